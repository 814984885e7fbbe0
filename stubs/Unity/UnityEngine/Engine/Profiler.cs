// Stand-in for Unity's Profiler (UnityEngine), written from what the game calls: reports the managed heap.
using System;

namespace UnityEngine
{
	public static class Profiler
	{
		public static uint usedHeapSize { get { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); } }

		public static uint GetMonoUsedSize()
		{
			return usedHeapSize;
		}

		public static uint GetTotalUnusedReservedMemory()
		{
			return (uint)Math.Max(0, Math.Min(GC.GetGCMemoryInfo().HeapSizeBytes - GC.GetTotalMemory(false), uint.MaxValue));
		}
	}
}
