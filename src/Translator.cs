/*
 * Loads the localisation XML from Resources in Initialize, which must run before any lookup.
 * GetTranslation returns the first Text element whose tag attribute matches, reads the child named
 * by the language, and turns literal \n into newlines.
 */
using UnityEngine;
using System.Xml;

public class Translator : Singleton<Translator>
{
	protected Translator() {}
	
	private static string XMLNAME="localisation";	
	private static XmlDocument _XMLDoc = new XmlDocument();
	
	// Initialize the translation file
	public void Initialize()
	{
		TextAsset textXML = (TextAsset)Resources.Load(XMLNAME, typeof(TextAsset));
		_XMLDoc.LoadXml(textXML.text);
	}
	
	// Lookup the translated string in the current language
	public string GetTranslation(string pTag, string pLanguage)
	{
		string result = string.Empty;
		// A null tag or a tag without '#' returns an empty string.
		if (pTag != null && pTag.Contains("#"))
		{
			XmlNodeList nodes = _XMLDoc.GetElementsByTagName("Text");
			foreach(XmlNode node in nodes)
			{
				if (node.Attributes["tag"].Value == pTag)
				{
					result = node.SelectSingleNode(pLanguage).InnerText.Replace("\\n", System.Environment.NewLine);
					break;
				}
			}
		}
		return result;
	}
}
