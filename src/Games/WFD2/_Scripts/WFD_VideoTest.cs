/*
 * Test harness for a list of video players. Start prepares each player and hooks PlayAllVideos to
 * the button bar's play event, which starts every player with false as the second argument.
 * Ticking playNext in the inspector makes Update advance currentIndex with wrap-around and play
 * that single player with true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Games.WFD2._Scripts
{
    public class WFD_VideoTest : MonoBehaviour
    {
        public bool playNext;
        public List<UIRawImageVideoPlayer> VideoPlayers;
        public int currentIndex;
        
        public MainButtonBar ButtonBar;

        void Start()
        {
            foreach (UIRawImageVideoPlayer uiRawImageVideoPlayer in VideoPlayers)
            {
                uiRawImageVideoPlayer.Prepare();
            }
            
            ButtonBar.OnPlayActionEvent += PlayAllVideos;
        }

        /// <summary>
        /// This unsubscribes from the same ButtonBar that Start subscribed to.
        /// </summary>
        private void OnDestroy()
        {
            ButtonBar.OnPlayActionEvent -= PlayAllVideos;
        }

        private void PlayAllVideos()
        {
            for (int i = 0; i < VideoPlayers.Count; i++)
            {
                VideoPlayers[i].Play(null, false);
            }
        }

        void Update()
        {
            if (!playNext)
            {
                return;
            }

            playNext = false;
            // The index advances before playing. Starting from 0, the first tick plays index 1.
            // With 3 players, index 2 advances to 3, wraps to 0 and plays the first player.
            currentIndex++;
            
            if(currentIndex >= VideoPlayers.Count)
            {
                currentIndex = 0;
            }
            PlayNextVideo();
        }

        /// <summary>
        /// This plays whatever currentIndex holds, without the range check that Update performs.
        /// </summary>
        public void PlayNextVideo()   
        {
            VideoPlayers[currentIndex].Play(null, true);
        }
    }
}
