/// <summary>
/// Interface texts in the language of Settings.Pool, from the "localisation" resource through the
/// Translator. Each call looks the text up again, so after a change of pool the next text comes in
/// the new language.
/// </summary>
public static class Data
{
	// Loads the texts; until then every getter returns an empty string.
	public static void UpdateTexts()
	{
		// Data keeps no texts of its own, so only the Translator's state is filled here; a later
		// change of Settings.Pool needs no new call, since every getter asks again.
		Translator.Instance.Initialize();
	}

	private static string Get(string pTag)
	{
		// Tags take the form section#name, for example button#yes. With Settings.Pool at "NL",
		// GetYesButton asks the Translator for button#yes in NL. After the pool switches to "EN",
		// the same call yields the English text.
		return Translator.Instance.GetTranslation(pTag, Settings.Pool);
	}

	public static string GetAcceptButton()
	{
		return Get("button#accept");
	}

	public static string GetReadButton()
	{
		return Get("button#read");
	}

	public static string GetYesButton()
	{
		return Get("button#yes");
	}

	public static string GetNoButton()
	{
		return Get("button#no");
	}

	public static string GetEulaMessage()
	{
		return Get("eula#message");
	}

	public static string GetDeleteWarning()
	{
		return Get("favorites#delete");
	}

	public static string GetFavoritesLimitReachedMessage()
	{
		return Get("favorites#limit");
	}

	public static string GetFavoritesLimitAlmostReachedMessage()
	{
		return Get("favorites#almostlimit");
	}

	public static string GetOptionsHelp()
	{
		return Get("options#help");
	}

	public static string GetOptionsInfo()
	{
		return Get("options#info");
	}

	public static string GetOptionsMore()
	{
		return Get("options#more");
	}

	public static string GetOptionsSharing()
	{
		return Get("options#sharing");
	}

	public static string GetOptionsTheme()
	{
		return Get("options#theme");
	}

	public static string GetPoolWarning()
	{
		return Get("pool#warning");
	}

	public static string GetIsSharing()
	{
		return Get("share#busy");
	}

	public static string GetQueueNotReady()
	{
		return Get("share#queuenotready");
	}

	public static string GetRatingSuccess()
	{
		return Get("rating#success");
	}

	public static string GetRatingFailed()
	{
		return Get("rating#failed");
	}

	public static string GetReportSucces()
	{
		return Get("report#success");
	}

	public static string GetReportMessage()
	{
		return Get("report#message");
	}

	public static string GetWifiError()
	{
		return Get("error#wifi");
	}

	public static string GetWifiNotLoggedInError()
	{
		return Get("error#notloggedin");
	}

	public static string GetTimeoutError()
	{
		return Get("error#timeout");
	}

	public static string GetNoSoundError()
	{
		return Get("error#nosound");
	}

	public static string GetDatabaseBusy()
	{
		return Get("error#databasebusy");
	}

	public static string GetSyncingDataFailed()
	{
		return Get("error#syncing");
	}

	public static string GetRecordTokensNull()
	{
		return Get("tokens#record");
	}

	public static string GetListenTokensNull()
	{
		return Get("tokens#listen");
	}

	public static string GetDeleteSubmitWarning()
	{
		return Get("record#deletesubmit");
	}

	// The texts below hold {0} for the argument.
	public static string GetShareSuccess(string pNetwork)
	{
		// string.Format puts pNetwork where the text has {0}. A text without {0} comes back
		// unchanged, and a text holding {1} or a lone brace makes Format throw a FormatException.
		return string.Format(Get("share#success"), pNetwork);
	}

	public static string GetShareFailed(string pNetwork)
	{
		// The network name takes the place of {0}, so a null or empty pNetwork leaves that spot
		// blank rather than failing.
		return string.Format(Get("share#failed"), pNetwork);
	}

	public static string GetReportFail(string pError)
	{
		// pError is inserted as it is, so braces inside the error text do no harm: Format parses
		// only the template's own braces.
		return string.Format(Get("report#failed"), pError);
	}
}
