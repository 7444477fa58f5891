/*
 * Cycles a TextMeshPro label through a serialized list of messages, starting one second after
 * Awake and changing every five seconds until the object is destroyed.
 */
using System;
using UnityEngine;
using Random = System.Random;
using System.Collections.Generic;
using TMPro;
using ScriptsSharedByGames.Utils;

namespace Games.RTR2._Scripts
{
    public class MG_PrompterMessages : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro m_TMP;

        [SerializeField]
        private List<string> m_PrompterMessages = new List<string>();

        void Awake()
        {
            InvokeRepeating(nameof(UpdatePrompterMessage), 1, 5);
        }

        private void UpdatePrompterMessage()
        {
            var _message = m_PrompterMessages.Random();

            // Redraws while the pick equals the text already shown, but only when a different
            // message exists; with ["A","A"] no entry differs from "A", so the loop ends at once
            // and "A" stays.
            while (m_PrompterMessages.Count > 1 && m_TMP.text == _message && m_PrompterMessages.Exists(m => m != _message))
            {
                _message = m_PrompterMessages.Random();
            }

            m_TMP.text = _message;
        }

        private void OnDestroy()
        {
            CancelInvoke(nameof(UpdatePrompterMessage));
        }
    }
}
