/*
 * Spins text characters one after another about their own pivots. InitializeCharacterData saves
 * each character's four corners and pivot; each ProcessCharacterData call rotates those saved
 * corners by an eased angle from 0 to 360 × _turnsAmount degrees, writes them into the shared
 * vertices array and starts the next character once the latest one reaches stepTransition.
 * ResetText writes the saved corners back and resends the mesh.
 */
using UnityEngine;

namespace core.utils.TextVertexUtilities
{
    public class TextRotationAnimation : BaseTextAnimation
    {
        /// <summary>
        /// Whole revolutions per character; 0 leaves characters unrotated and a negative count
        /// spins the other way.
        /// </summary>
        [SerializeField]
        private int _turnsAmount;

        /// <summary>
        /// Unrotated corners per character; every frame rotates from these, so rounding never
        /// builds up across frames.
        /// </summary>
        private Vector2[] _botLeftPoints, _botRightPoints, _topLeftPoints, _topRightPoints;
        
        protected override void InitializeCharacterData()
        {
            var charCount = text.textInfo.characterCount;
            _botLeftPoints = new Vector2[charCount];
            _botRightPoints = new Vector2[charCount];
            _topLeftPoints = new Vector2[charCount];
            _topRightPoints = new Vector2[charCount];
        
            for (int i = 0; i < charCount; i++)
            {
                // TMP keeps a character's four vertices from vertexIndex as bottom-left, top-left,
                // top-right, bottom-right, the order the offsets below follow.
                var vertexIndex = text.textInfo.characterInfo[i].vertexIndex;
            
                _botLeftPoints[i] = vertices[vertexIndex];
                _topLeftPoints[i] = vertices[vertexIndex + 1];
                _topRightPoints[i] = vertices[vertexIndex + 2];
                _botRightPoints[i] = vertices[vertexIndex + 3];

                characterData[i].PivotPosition = GetPivotPosition(_topRightPoints[i], _botLeftPoints[i], charactersPivot);
            }
        }
    
        protected override void ProcessCharacterData()
        {
            for (int i = 0; i < animatingCharacterCount; i++)
            {
                if (!characterData[i].IsDone)
                {
                    var charIndex = i;
                    var charInfo = text.textInfo.characterInfo[charIndex];
                    // An invisible character such as a space has no quad; if it is the only one
                    // started, the count is raised so the next one begins.
                    if (!charInfo.isVisible)
                    {
                        if (animatingCharacterCount <= 1) animatingCharacterCount++;
                        continue;
                    }
        
                    var vertexIndex = charInfo.vertexIndex;

                    // E.g. 0.25 s elapsed of a 0.5 s durationPerLetter gives 0.5.
                    characterData[charIndex].Proportion = characterData[charIndex].ElapsedTime / durationPerLetter;
                    float easeIntensity = easePattern.Evaluate(characterData[charIndex].Proportion);

                    // Mathf.Lerp clamps the ease value to 0..1, so a curve overshooting 1 cannot
                    // spin past 360 × _turnsAmount; with 2 turns and ease 0.5 the angle is 360°.
                    float angleInRadians = Mathf.Lerp(0, 360 * _turnsAmount, easeIntensity) * Mathf.Deg2Rad;
                    float cos = Mathf.Cos(angleInRadians);
                    float sin = Mathf.Sin(angleInRadians);

                    // 2D rotation about the pivot: x' = px + dx·cos − dy·sin, y' = py + dx·sin +
                    // dy·cos, with d the saved corner minus the pivot; at whole turns the corners
                    // land back on their saved spots.
                    vertices[vertexIndex].x = characterData[charIndex].PivotPosition.x + 
                                              (_botLeftPoints[charIndex].x - characterData[charIndex].PivotPosition.x) * cos - 
                                              (_botLeftPoints[charIndex].y - characterData[charIndex].PivotPosition.y) * sin;
                    vertices[vertexIndex].y = characterData[charIndex].PivotPosition.y + 
                                              (_botLeftPoints[charIndex].x - characterData[charIndex].PivotPosition.x) * sin + 
                                              (_botLeftPoints[charIndex].y - characterData[charIndex].PivotPosition.y) * cos;

                    vertices[vertexIndex + 1].x = characterData[charIndex].PivotPosition.x + 
                                                  (_topLeftPoints[charIndex].x - characterData[charIndex].PivotPosition.x) * cos - 
                                                  (_topLeftPoints[charIndex].y - characterData[charIndex].PivotPosition.y) * sin;
                    vertices[vertexIndex + 1].y = characterData[charIndex].PivotPosition.y + 
                                                  (_topLeftPoints[charIndex].x - characterData[charIndex].PivotPosition.x) * sin + 
                                                  (_topLeftPoints[charIndex].y - characterData[charIndex].PivotPosition.y) * cos;

                    vertices[vertexIndex + 2].x = characterData[charIndex].PivotPosition.x + 
                                                  (_topRightPoints[charIndex].x - characterData[charIndex].PivotPosition.x) * cos - 
                                                  (_topRightPoints[charIndex].y - characterData[charIndex].PivotPosition.y) * sin;
                    vertices[vertexIndex + 2].y = characterData[charIndex].PivotPosition.y + 
                                                  (_topRightPoints[charIndex].x - characterData[charIndex].PivotPosition.x) * sin + 
                                                  (_topRightPoints[charIndex].y - characterData[charIndex].PivotPosition.y) * cos;

                    vertices[vertexIndex + 3].x = characterData[charIndex].PivotPosition.x + 
                                                  (_botRightPoints[charIndex].x - characterData[charIndex].PivotPosition.x) * cos - 
                                                  (_botRightPoints[charIndex].y - characterData[charIndex].PivotPosition.y) * sin;
                    vertices[vertexIndex + 3].y = characterData[charIndex].PivotPosition.y + 
                                                  (_botRightPoints[charIndex].x - characterData[charIndex].PivotPosition.x) * sin + 
                                                  (_botRightPoints[charIndex].y - characterData[charIndex].PivotPosition.y) * cos;


                    // Done characters are skipped later and keep their last written corners.
                    if (characterData[charIndex].Proportion >= 1) characterData[charIndex].IsDone = true;

                    // Stagger: once the latest started character reaches stepTransition, e.g. 0.5
                    // meaning halfway, one more starts; the loop bound is re-read, so it is
                    // processed in this same call.
                    if (animatingCharacterCount < text.textInfo.characterCount &&
                        characterData[animatingCharacterCount - 1].Proportion >= stepTransition)
                    {
                        animatingCharacterCount++;
        
                        var nextIndex = animatingCharacterCount - 1;
                        if (nextIndex < text.textInfo.characterCount)
                        {
                            charInfo = text.textInfo.characterInfo[nextIndex];
                            // An invisible next character is stepped over at once so the stagger
                            // waits on a visible one.
                            if (!charInfo.isVisible && animatingCharacterCount < text.textInfo.characterCount) animatingCharacterCount++;
                        }
                    }

                    // Time is added after drawing, so a character's first frame shows it at
                    // Proportion 0.
                    characterData[charIndex].ElapsedTime += Time.deltaTime;
                }
            }
        }
    
        public override void ResetText()
        {
            // Regenerates the TMP mesh, then overwrites positions with the saved corners; it needs
            // InitializeCharacterData to have run for the same character count.
            text.ForceMeshUpdate();
            var charCount = text.textInfo.characterCount;
            for (int i = 0; i < charCount; i++)
            {
                var vertexIndex = text.textInfo.characterInfo[i].vertexIndex;

                vertices[vertexIndex] = _botLeftPoints[i];
                vertices[vertexIndex + 1] = _topLeftPoints[i];
                vertices[vertexIndex + 2] = _topRightPoints[i];
                vertices[vertexIndex + 3] = _botRightPoints[i];
            }

            mesh.vertices = vertices;
            text.canvasRenderer.SetMesh(mesh);
        }
    }
}
