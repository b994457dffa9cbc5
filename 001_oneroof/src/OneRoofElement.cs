/*
 * Describes one roof piece and computes its collision cuboids inside a single block. Each piece is
 * built as stepped boxes facing east (+X) from its slope, type, variant, placement and corner
 * side, and each box is then rotated about the block centre to its compass orientation. Slope
 * picks the step size and the rows of OffsetLookUp and EaveSizeLookup, so both tables rely on a
 * slope from 1 to 5. ToString renders the same fields as a slash-separated code ending in a
 * wildcard.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace oneroof.src
{
    public struct OneRoofElement
    {
        public enum Type
        {
            roof,
            ridge,
            eave,
        }
        public enum Variant
        {
            main,
            corner,
            hip,
            connect
        }
        public enum Placement
        {
            none,
            lower,
            middle,
            upper,
        }
        public enum CornerOrientation
        {
            none,
            cw,
            ccw
        }

        public string orientation;
        /// <summary>
        /// Valid from 1 to 5, with 3 as the midpoint: |slope - 3| picks the OffsetLookUp row and
        /// slope - 1 picks the EaveSizeLookup row.
        /// </summary>
        public int slope;
        public Type type;
        public Variant variant;
        /// <summary>
        /// none has value 0, so it can't be used with CollisionBoxes, which indexes OffsetLookUp by
        /// placement minus one before looking at the type.
        /// </summary>
        public Placement placement;
        public CornerOrientation cornerOrientation;
        /// <summary>
        /// Stored and printed by ToString; CollisionBoxes takes its own fill argument and doesn't
        /// read this field.
        /// </summary>
        public bool fill;

        /// <summary>
        /// The overloads differ only in whether cornerOrientation (default none) and fill (default
        /// false) are given.
        /// </summary>
        public OneRoofElement(string orientation, int slope, Type type, Variant variant, Placement placement)
        {
            this.orientation = orientation;
            this.slope = slope;
            this.type = type;
            this.variant = variant;
            this.placement = placement;
            cornerOrientation = CornerOrientation.none;
            fill = false;
        }
        public OneRoofElement(string orientation, int slope, Type type, Variant variant, Placement placement, CornerOrientation cornerOrientation)
        {
            this.orientation = orientation;
            this.slope = slope;
            this.type = type;
            this.variant = variant;
            this.placement = placement;
            this.cornerOrientation = cornerOrientation;
            this.fill = false;
        }
        public OneRoofElement(string orientation, int slope, Type type, Variant variant, Placement placement, bool fill)
        {
            this.orientation = orientation;
            this.slope = slope;
            this.type = type;
            this.variant = variant;
            this.placement = placement;
            cornerOrientation = CornerOrientation.none;
            this.fill = fill;
        }
        public OneRoofElement(string orientation, int slope, Type type, Variant variant, Placement placement, CornerOrientation cornerOrientation, bool fill)
        {
            this.orientation = orientation;
            this.slope = slope;
            this.type = type;
            this.variant = variant;
            this.placement = placement;
            this.cornerOrientation = cornerOrientation;
            this.fill = fill;
        }
        /// <summary>
        /// Boxes the struct and copies it field by field, so the orientation string reference is
        /// shared.
        /// </summary>
        public OneRoofElement ShallowCopy()
        {
            return (OneRoofElement)this.MemberwiseClone();
        }

        public override string ToString()
        {
            string debugString;
            debugString = string.Format(orientation + "/slope-{0}/", slope);
            debugString += type.ToString() + "/";
            debugString += variant.ToString();
            if (fill)
                debugString += "-fill";
            debugString += "/";
            if (cornerOrientation != CornerOrientation.none)
                debugString += cornerOrientation.ToString() + "/";
            debugString += placement.ToString() + "/*";

            return debugString;
        }

        /// <summary>
        /// Each row is an offset indexed by line placements
        /// Negative slopes map to positive slopes
        /// </summary>
        private static readonly int[,] OffsetLookUp = new int[,] {
          //        lower middle upper
          /* 0 */  { 0,   0,  0 },
          /* 1 */  { 0,   0,  2 },
          /* 2 */  { 0,   2,  4 } };

        /// <summary>
        /// Row is slope - 1. Column 0 is the eave's width along X back from the east face, and
        /// column 1 is its height down from the top. At slope 5 the width is split into two steps.
        /// </summary>
        private static readonly float[,] EaveSizeLookup = new float[,]
        {
            { 0.65f, 0.3f }, //pitch vs shallow
            { 0.5f, 0.35f }, //low vs shallow
            { 0.5f, 0.5f }, //mid vs shallow
            { 0.45f, 0.5f }, //steep vs shallow
            { 0.5f, 1f } //near-vertical
        };

        /// <summary>
        /// Returns a list of collision boxes for this element, rotated to face its orientation.
        /// </summary>
        public List<Cuboidf> CollisionBoxes(bool fill = false)
        {
            List<Cuboidf> cuboids = new List<Cuboidf>();

            float rot = 0;
            // Boxes are built facing east and rotated at the end, so east needs no turn, and an
            // unrecognised orientation also leaves rot at 0.
            switch (orientation)
            {
                case "north":
                    rot = 90;
                    break;
                case "south":
                    rot = 270;
                    break;
                case "west":
                    rot = 180;
                    break;
                case "east":
                    rot = 0;
                    break;
            }

            //get the iteration values for roofs
            int segments = Math.Abs(3 - slope) * 2 + 2;
            // Slopes further from 3 get finer steps: slope 3 gives 2 segments of 0.5, slopes 2 and
            // 4 give 4 of 0.25, and slopes 1 and 5 give 6 of 1/6.
            float dimension = 1f / segments;
            // Example: slope 1 upper reads OffsetLookUp[2, 2] = 4, so positionOffset = 4/6 ≈
            // 0.667. This runs before the switch, so placement must be valid even for eaves, which
            // ignore it.
            float positionOffset = (OffsetLookUp[Math.Abs(slope - 3), (int)placement - 1]) * dimension;

            switch (type)
            {
                case Type.roof:
                    for (int i = 0; i < 2; i++)
                    {
                        Cuboidf cuboid;
                        // Shallow slopes stack two slabs, with X from down0 (0, then 0.5) to 1 and
                        // Y from down to up. Slope 1 upper gives Y 0.667–0.833 across the full
                        // width, then Y 0.833–1 over the east half. With fill, the first slab
                        // drops to Y 0.
                        if (slope < 3)
                        {
                            float down = i * dimension + positionOffset;
                            float down0 = i * 0.5f;
                            float up = positionOffset + dimension + i * dimension;
                            float back = 0;
                            float front = 1;
                            if (variant == Variant.corner)
                            {
                                // Corners narrow along Z by the same half step as X. cw spans
                                // down0 to 1, and ccw mirrors it from 1 - down0 to 0.
                                back = cornerOrientation == CornerOrientation.cw ? down0 : 1f - down0;
                                front = cornerOrientation == CornerOrientation.cw ? 1f : 0;
                            }
                            //make sure to close the corners before a fill
                            else if (fill && i == 0)
                                down = 0;

                            //keep adjusting cuboid
                            cuboid = new Cuboidf(down0, down, back, 1, up, front);
                        }
                        else
                        {
                            // Slopes of 3 and above stand two columns side by side, with X from
                            // down to up0 and Y up to 0.5 and then 1. Slope 5 lower gives X 0–1/6
                            // at half height, then X 1/6–2/6 at full height. With fill, the second
                            // column reaches X 1.
                            float down = positionOffset + i * dimension;
                            float down0 = 0;
                            float up = i * 0.5f + 0.5f;
                            float up0 = down + dimension;
                            float back = 0;
                            float front = 1;
                            if (variant == Variant.corner)
                            {
                                // Each corner column's Z extent starts where its X extent starts.
                                back = cornerOrientation == CornerOrientation.cw ? down : 1f - down;
                                front = cornerOrientation == CornerOrientation.cw ? 1f : 0;
                            }
                            else if (fill && i == 1)
                                up0 = 1;

                            cuboid = new Cuboidf(down, down0, back, up0, up, front);
                        }
                        //rotate to face the correct orientation
                        cuboids.Add(cuboid.RotatedCopy(0, rot, 0, new Vec3d(0.5, 0.5, 0.5)));
                    }
                    break;
                case Type.ridge:
                    // Below slope 3 a ridge is just the first slab of the roof case, dropped to Y
                    // 0 with fill, and variant isn't consulted.
                    if (slope < 3)
                    {
                        int i = 0;
                        float down = i * dimension + positionOffset;
                        float down0 = i * 0.5f;
                        float up = positionOffset + dimension + i * dimension;
                        float back = 0;
                        float front = 1;
                        if (fill && i == 0)
                            down = 0;

                        Cuboidf cuboid = new Cuboidf(down0, down, back, 1, up, front);
                        cuboids.Add(cuboid.RotatedCopy(0, rot, 0, new Vec3d(0.5, 0.5, 0.5)));
                    }
                    else
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            // At slope 3 only the half-height column over X 0–0.5 is kept.
                            if (slope == 3 && i == 1)
                                continue;
                            float down = positionOffset + i * dimension;
                            float down0 = 0;
                            float up = i * 0.5f + 0.5f;
                            float up0 = down + dimension;

                            float back = 0;
                            float front = 1;
                            // Hip columns narrow symmetrically in Z by their X start. Slope 4
                            // lower gives Z 0–1, then Z 0.25–0.75.
                            if (variant == Variant.hip)
                            {
                                back = positionOffset + i * dimension;
                                front = 1 - back;
                            }
                            else if (variant == Variant.connect)
                            {
                                //ignore other segment
                                if (i == 1 || dimension == 0.5f)
                                    continue;
                                // A connect piece is one full-height box from one segment past the
                                // offset to the east face, inset one segment on each Z side. Slope
                                // 4 lower gives X 0.25–1 and Z 0.25–0.75. At slope 3 dimension is
                                // 0.5, so no box is made.
                                up = 1;
                                up0 = 1;
                                down = positionOffset + dimension;
                                back = dimension;
                                front = 1 - dimension;
                            }
                            else if (fill && i == 1)
                                up0 = 0.5f;

                            Cuboidf cuboid = new Cuboidf(down, down0, back, up0, up, front);
                            cuboids.Add(cuboid.RotatedCopy(0, rot, 0, new Vec3d(0.5, 0.5, 0.5)));
                        }
                    }

                    break;
                case Type.eave:
                {
                    // Eaves sit against the top of the east face. Slope 1 gives X 0.35–1 and Y
                    // 0.7–1.
                    float down1 = 1f - EaveSizeLookup[slope - 1, 0];
                    float up1 = 1f - EaveSizeLookup[slope - 1, 1];

                    float back1 = 0;
                    float up0 = 1;
                    float down0 = 1f;
                    float front1 = 1;
                    // At slope 5 the 0.5-wide, full-height eave becomes two steps: X 0.75–1 up to
                    // Y 1, then X 0.5–0.75 up to Y 0.5.
                    if (slope == 5)
                    {
                        down1 = down1 + EaveSizeLookup[slope - 1, 0] / 2f;
                        if (variant == Variant.corner)
                        {
                            back1 = cornerOrientation == CornerOrientation.cw ? down1 : 1f - down1;
                            front1 = cornerOrientation == CornerOrientation.cw ? 1f : 0;
                        }
                        Cuboidf cuboid1 = new Cuboidf(down1, up1, back1, up0, down0, front1);
                        cuboids.Add(cuboid1.RotatedCopy(0, rot, 0, new Vec3d(0.5, 0.5, 0.5)));

                        // The second step's X end reuses the first step's start, and its start
                        // moves back a further quarter.
                        up0 = down1;
                        down1 = up0 - EaveSizeLookup[slope - 1, 0] / 2f;
                        down0 = 0.5f;
                        if (variant == Variant.corner)
                        {
                            back1 = cornerOrientation == CornerOrientation.cw ? down1 : 1f - down1;
                            front1 = cornerOrientation == CornerOrientation.cw ? 1f : 0;
                        }
                        cuboid1 = new Cuboidf(down1, up1, back1, up0, down0, front1);
                        cuboids.Add(cuboid1.RotatedCopy(0, rot, 0, new Vec3d(0.5, 0.5, 0.5)));
                    }
                    else
                    {
                        // The corner's Z extent matches its X extent, giving a square footprint at
                        // the corner.
                        if (variant == Variant.corner)
                        {
                            back1 = cornerOrientation == CornerOrientation.cw ? down1 : 1f - down1;
                            front1 = cornerOrientation == CornerOrientation.cw ? up0 : 1f - up0;
                        }
                        Cuboidf cuboid1 = new Cuboidf(down1, up1, back1, up0, down0, front1);
                        cuboids.Add(cuboid1.RotatedCopy(0, rot, 0, new Vec3d(0.5, 0.5, 0.5)));

                    }


                    break;
                }
            }
            // Each box is already rotated. The list holds at most two boxes, and a connect ridge
            // at slope 3 returns it empty.
            return cuboids;
        }
    }



}
