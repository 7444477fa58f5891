/*
 * Grid data built from the "freeplays" list of a play dictionary. The constructor runs the base
 * constructor, then ParseFreeplays, which sizes currentPlays, records totalPlays and fills each
 * slot with grid data set from that entry's "play" dictionary. InitializeCurrentPlaysData and
 * CreatePlayData are virtual hooks that let subclasses choose the array and element types. Because
 * they are called from this constructor, overrides run before a subclass's own constructor body
 * has executed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.telbeno.cabinet.network;
using Random = UnityEngine.Random;
using SlotsGame.Utility;

namespace SlotsGame.SharedResources
{
    public class FirelinkData : GridData
    {
        protected int totalPlays;
        protected GridData[] currentPlays { get; set; }

        /// <summary>
        /// This data describes the freeplays played during this sequence
        /// </summary>
        public GridData[] CurrentPlays { get => currentPlays; }

        protected void ParseFreeplays(Dictionary<string, object> play)
        {
            //Firelink does not have previous plays, it just has current ones
            var freeplaysData = play["freeplays"] as List<object>;
            // The array must be created before totalPlays is read from its length. An empty list
            // gives zero plays.
            InitializeCurrentPlaysData(freeplaysData.Count);
            totalPlays = currentPlays.Length;

            {
                Dictionary<string, object> freeValuesData;
                for (int i = 0; i < totalPlays; i++)
                {
                    // Each freeplay entry must be a dictionary containing "play". A missing key
                    // throws, and a non-dictionary value gives null.
                    freeValuesData = (freeplaysData[i] as Dictionary<string, object>)["play"] as Dictionary<string, object>;

                    currentPlays[i] = CreatePlayData();
                    currentPlays[i].SetPlayValues(freeValuesData, false, false);
                }
            }
        }

        protected virtual void InitializeCurrentPlaysData(int initialSize)
        {
            currentPlays = new GridData[initialSize];
        }

        public FirelinkData(Dictionary<string, object> play) : base()
        {
            ParseFreeplays(play);
        }

        protected virtual GridData CreatePlayData()
        {
            return new GridData();
        }
    }
}
