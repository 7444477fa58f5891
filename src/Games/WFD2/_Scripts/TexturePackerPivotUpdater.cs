/*
 * Rewrites the last two fields of matching lines in a semicolon-separated text file from an
 * edit-mode inspector toggle. When bla is ticked, Update clears it and runs ResizePivot once on
 * targetFilePath. ResizePivot reads every line. For each line containing imageNamePrefix, ignoring
 * case, it replaces fields 5 and 6 with values computed from that line's size fields and
 * maxWidth/maxHeight. It then writes the whole file back.
 */
using System;
using UnityEngine;

namespace Games.WFD2._Scripts
{
    [ExecuteInEditMode]
    public class TexturePackerPivotUpdater : MonoBehaviour
    {
        public int maxWidth;
        public int maxHeight;
        public string imageNamePrefix;
        public string targetFilePath;
        public bool bla;
        
        // Update is called once per frame
        public void Update()
        {
            if(bla)
            {
                // The flag is cleared before the rewrite, so one tick causes exactly one pass even
                // though Update keeps running every editor frame.
                bla = false;
                ResizePivot(targetFilePath);
            }
        }

        private void ResizePivot(string filePath)
        {
            string[] allLines = System.IO.File.ReadAllLines(filePath);
            for(int i = 0; i < allLines.Length; i++)
            {
                string line = allLines[i];
                if(line.ToLower().Contains(imageNamePrefix.ToLower()))
                {
                    // A matching line needs at least seven fields; with fewer, the indexing below
                    // throws and the file is not written.
                    string[] lineData = line.Split(';');
                    var path = lineData[0];
                    var pixelRect = lineData[1];
                    var scale = lineData[2];
                    var sizeX = lineData[3];
                    var sizeY = lineData[4];
                    var posX = lineData[5];
                    var posY = lineData[6];
                    
                    // Worked example: sizeY 200 with maxHeight 100 gives (200 - 50) / 200 = 0.75.
                    double imgY = Convert.ToDouble(sizeY);
                    // The comma-to-dot swap keeps a dot decimal separator in the output when the
                    // current culture formats with a comma.
                    string valueToReplace =  ((imgY - maxHeight * 0.5f) / imgY).ToString().Replace(",", ".");
                    // Only the posY field is swapped; the line is rebuilt from its fields below.
                    lineData[6] = valueToReplace;
                    
                    
                    double imgX = Convert.ToDouble(sizeX);
                    string valueToReplaceX =  ((imgX - maxWidth * 0.5f) / imgX).ToString().Replace(",", ".");
                    lineData[5] = valueToReplaceX;
                    // Fields 0 to 4 are written back unchanged; only posX and posY differ in the
                    // rebuilt line.
                    line = string.Join(";", lineData);
                    
                    allLines[i] = line;
                }
            }
            
            System.IO.File.WriteAllLines(filePath, allLines);
        }
    }
}
