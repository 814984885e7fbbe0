namespace Chimera.Library.Components.Interfaces
{
	public interface IStorageService
	{
		bool HasKey(string key);

		void DeleteKey(string key);

		int GetInt(string key, int defaultValue = 0);

		void SetInt(string key, int value);

		float GetFloat(string key, float defaultValue = 0f);

		void SetFloat(string key, float value);

		string GetString(string key, string defaultValue = "");

		void SetString(string key, string value);
	}
}
