namespace VaultClientUILib
{
	/// <summary>
	/// A control whose layout can be saved to and restored from a setting string.
	/// </summary>
	public interface ISettingSerializable
	{
		string GetSettingString();
		void SetSettingString(string settingString);
	}
}
