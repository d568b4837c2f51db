/*
 * Shows the record and listen token counts from Settings as two four-digit displays, with one
 * TextMesh per digit. Start collects the digit meshes from children named "1" to "4" of each
 * counter transform. Update redraws a display only when its count differs from the value it last
 * drew, so unchanged counts cost no string work per frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class CounterManager : MonoBehaviour
{
    public Transform RecordCounter;
    public Transform ListenCounter;

    private const int MAX_DIGITS = 4;

    private List<TextMesh> RecordTextArr = new List<TextMesh>();
    private List<TextMesh> ListenTextArr = new List<TextMesh>();

    /// <summary>
    /// -1 differs from any count of zero or more, so the first Update always draws both displays.
    /// </summary>
    private int _PreviousListenTokenCount = -1;
    private int _PreviousRecordTokenCount = -1;

    private void Start()
    {
        for (int pI = 0; pI < MAX_DIGITS; pI++)
        {
            RecordTextArr.Add(RecordCounter.FindChild((pI + 1).ToString()).GetComponent<TextMesh>());

            ListenTextArr.Add(ListenCounter.FindChild((pI + 1).ToString()).GetComponent<TextMesh>());
        }
    }

    private void Update()
    {
        #region Record Tokens.
        if (Settings.RecordTokenCount != _PreviousRecordTokenCount)
        {
            string pText = string.Empty;
            // Pads to four characters: 7 becomes "0007", 42 becomes "0042", 315 becomes "0315";
            // counts above 9999 are clamped and show "9999".
            if (Settings.RecordTokenCount < 10)
            {
                pText = "000" + Settings.RecordTokenCount;
            }
            else if (Settings.RecordTokenCount < 100)
            {
                pText = "00" + Settings.RecordTokenCount;
            }
            else if (Settings.RecordTokenCount < 1000)
            {
                pText = "0" + Settings.RecordTokenCount;
            }
            else 
            { 
                pText = Mathf.Clamp(Settings.RecordTokenCount, 1000, 9999).ToString();
            }
                
            for (int pI = 0; pI < MAX_DIGITS; pI++)
            {
                // Character pI goes to the mesh from child pI + 1, so the leftmost digit is child
                // "1".
                RecordTextArr[pI].text = pText.Substring(pI, 1);
            }

            // Stored after drawing, so the display is rewritten again only once the setting
            // changes.
            _PreviousRecordTokenCount = Settings.RecordTokenCount;
        }
        #endregion

        #region Listen Tokens
        if (Settings.ListenTokenCount != _PreviousListenTokenCount)
        {
            string pText = string.Empty;
            if (Settings.ListenTokenCount < 10)
            {
                pText = "000" + Settings.ListenTokenCount;
            }
            else if (Settings.ListenTokenCount < 100)
            {
                pText = "00" + Settings.ListenTokenCount;
            }
            else if (Settings.ListenTokenCount < 1000)
            {
                pText = "0" + Settings.ListenTokenCount;
            }
            else 
            {
                pText = Mathf.Clamp(Settings.ListenTokenCount, 1000, 9999).ToString();
            }

            for (int pI = 0; pI < MAX_DIGITS; pI++)
            {
                ListenTextArr[pI].text = pText.Substring(pI, 1);
            }

            _PreviousListenTokenCount = Settings.ListenTokenCount;
        }
        #endregion
    }
}
