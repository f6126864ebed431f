/*
 * Maps the current UI culture's two-letter language code to a Unity SystemLanguage, and keeps one
 * instance across scene loads, reachable through Inst.
 */
using UnityEngine;
using System.Globalization;

/// <summary>
/// Persistent holder of the device language, read from the system's culture.
/// </summary>
public class LocalizationInit : MonoBehaviour
{
	public static LocalizationInit Inst { get; private set; }

	public SystemLanguage GetSystemLanguage
	{
		get
		{
			switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
			{
				case "fr": return SystemLanguage.French;
				case "de": return SystemLanguage.German;
				case "it": return SystemLanguage.Italian;
				case "es": return SystemLanguage.Spanish;
				case "pt": return SystemLanguage.Portuguese;
			}
			// Every other code, such as "ja", falls back to English.
			return SystemLanguage.English;
		}
	}

	void Awake()
	{
		Inst = this;
		DontDestroyOnLoad(this);
	}
}
