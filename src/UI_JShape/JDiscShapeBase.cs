/*
 * Shared disc generator that clamps sectors, derives a transparent rim colour and feeds
 * GenerateSector turn fractions up to fill, leaving vertex layout to subclasses.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI_JShape
{


    public abstract class JDiscShapeBase : JShapeBase
    {
        public int sectors = 60;
        public float startAngle;
        public float radius = 50;
        public float fill = 1;
        public float antialiasingAmount = 1;
        protected Color aaVerterColor;




        protected JDiscShapeBase(int triangleSkipPattern) : base(triangleSkipPattern)
        {
        }


        protected override void BuildShape()
        {
            base.BuildShape();

            if (fill <= 0)
                return;

            sectors = Mathf.Max(sectors, 4);
            aaVerterColor = new Color(color.r, color.g, color.b, 0);

            float fSectors = sectors * fill;

            // This is the fractional part of the sector count; e.g. sectors 10 and fill 0.25 give
            // fSectors 2.5, so the loop passes 0, 0.1, 0.2 and the final call passes 0.25.
            float angularFill = fSectors - Mathf.FloorToInt(sectors * fill);

            for (float i = 0; i <= fSectors; i++)
            {
                float t = i / fSectors;
                GenerateSector(t * fill);
            }

            if (angularFill > 0)
                GenerateSector(fSectors / sectors);
        }

        protected abstract void GenerateSector(float t);
    }
}
