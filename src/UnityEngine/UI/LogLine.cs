/*
 * One row of a log list whose cells hold id, date and message. LoadWithEventLog shortens the shown
 * message to 40 characters, or 70 in one-column mode, but keeps the full text. OnButtonClick joins
 * the cells into one string, with the full message in place of cell 2, and raises
 * onButtonClickEvent. SetLineRawText and SetLineTexts write cells directly and leave fullMessage
 * unchanged.
 */
using System;
using com.telbeno.cabinet.log;
using TMPro;
using UnityEngine;

namespace UnityEngine.UI
{
    public class LogLine : MonoBehaviour
    {
        public delegate void OnButtonClickHandler(String message);
        public event OnButtonClickHandler onButtonClickEvent;

        public TextMeshProUGUI[] cells;

        [SerializeField] private Image bg;

        [Header("Colors")]
        [SerializeField] private Color[] baseColors;

        [Header("Check to activate one collumn behaviour")]
        [SerializeField] private bool isOneCollumn;

        const int MAX_LENGTH = 40;
        const int MAX_LENGHT_ONE_COLUMN = 70;

        string fullMessage = String.Empty;

        public void OnButtonClick()
        {
            String message = String.Empty;

            for (int i = 0; i < cells.Length; i++)
            {
                // One-column mode skips cells 0 and 1, and cell 2 always uses the full message.
                // Two spaces separate parts, none after the last cell. With three cells holding
                // "7", a date and "abc", the result is "7  date  abc", or just "abc" in one-column
                // mode.
                if (i >= 2 || isOneCollumn == false)
                {
                    if (i == 2)
                    {
                        message += this.fullMessage;
                    }
                    else
                    {
                        message += cells[i].text;
                    }
                    if (i < cells.Length - 1)
                    {
                        message += "  ";
                    }
                }
            }

            onButtonClickEvent?.Invoke(message);
        }

        public void SetLineColorType(int colorType)
        {
            // colorType must be a valid index into baseColors.
            bg.color = baseColors[colorType];
        }

        public void SetLineRawText(string text, char separator)
        {
            // Extra parts beyond the cell count are ignored. With fewer parts, the remaining cells
            // keep their old text.
            string[] texts = text.Split(separator);

            for (int i = 0; i < cells.Length; i++)
            {
                if (texts.Length <= i)
                {
                    break;
                }
                cells[i].text = texts[i];
            }
        }

        public void SetLineTexts(params string[] texts)
        {
            // Passing more texts than cells throws IndexOutOfRangeException.
            for (int i = 0; i < texts.Length; i++)
            {
                cells[i].text = texts[i];
            }
        }

        public void LoadWithEventLog(EventLog log)
        {
            cells[0].text = log.id_log.ToString();

            cells[1].text = log.loggedDate.ToString();

            this.fullMessage = log.message;
            // For a 55-character message, normal mode shows the first 40 characters and one-column
            // mode shows all 55.
            int maxMessageLength = isOneCollumn ? MAX_LENGHT_ONE_COLUMN : MAX_LENGTH;
            if (log.message.Length > maxMessageLength)
            {
                cells[2].text = log.message.Substring(0, maxMessageLength);
            }
            else
            {
                cells[2].text = log.message;
            }

        }

        public void LoadJustResume(string resume)
        {
            cells[0].text = String.Empty;
            cells[1].text = String.Empty;
            // Id and date are cleared, and the summary becomes the full message, so a click
            // reports it.
            this.fullMessage = resume;
            cells[2].text = resume;
        }
    }
}
