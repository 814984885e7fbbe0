using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.Models
{
	public class ExpeditionData
	{
		public string NameId { get; set; }
		public long StartTime { get; set; }
		public ExpeditionStatus Status { get; set; }
		public List<InventoryData> Rewards { get; set; }
	}
}
