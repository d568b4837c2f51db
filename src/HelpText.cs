/*
 * On every enable, sets each text mesh to the uppercased translation keyed by the tag plus its
 * 1-based position.
 */
using UnityEngine;

public class HelpText : MonoBehaviour
{
  public TextMesh[] HelpTexts;
  
  public string HelpXmlTag = "";

  void OnEnable()
  {
    // Set translations
    for(int i=0; i<HelpTexts.Length; i++)
    {
      HelpTexts[i].text = Translator.Instance.GetTranslation(HelpXmlTag + (i+1), Settings.Pool).ToUpper();
    }
  }
}
