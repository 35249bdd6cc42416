/*
 * Splits the reference viewport into a grid of virtual viewports, one per camera. AddViewport
 * places each new viewport in the first free grid cell and widens the used column and row counts
 * (mXSlots, mYSlots). SplitViewports then divides the reference width and height by those counts
 * and gives each viewport its device rectangle from its grid position. The reference viewport is
 * static, so every instance shares it, and reading it requires the engine instance to exist when
 * the type is first used.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace UnleashedEngine2D.ViewportManager
{
    public class UeViewportManager
    {
        /// <summary>
        /// Set from the engine's current viewport when the static field initializers run.
        /// </summary>
        private static Viewport mReferenceViewport = UnleashedEngine.Instance.GetGraphicsViewPort();
        private UnleashedEngine mEngine = UnleashedEngine.Instance;
        private int mXDimension = 2;
        private int mYDimension = 2;
        private int mXSlots = 0;
        private int mYSlots = 0;
        public IList<UeVirtualViewport> Viewports;
        /// <summary>
        /// Indexed as [y][x]. A null cell is free; the default grid is 2 by 2.
        /// </summary>
        private UeVirtualViewport[][] mViewportGrid;

        /// <summary>
        /// Assigning here changes the shared viewport without re-splitting, unlike
        /// OriginalViewport.
        /// </summary>
        public static Viewport ReferenceViewport {
            get { return mReferenceViewport; }
            set { mReferenceViewport = value; }
        }

        public Viewport OriginalViewport {
            get { return mReferenceViewport; }
            set {
                mReferenceViewport = value;
                SplitViewports();
            }
        }

        public UeViewportManager()
        {
            mViewportGrid = new UeVirtualViewport[mYDimension][];
            for (int y = 0; y < mYDimension; y++)
            {
                mViewportGrid[y] = new UeVirtualViewport[mXDimension];
                for (int x = 0; x < mXDimension; x++)
                {
                    mViewportGrid[y][x] = null;   
                }
            }
            Viewports = new List<UeVirtualViewport>();
        }

        /// <summary>
        /// Scans columns left to right and, within each column, rows from the bottom up. On a 2 by
        /// 2 grid the cells fill in the order (0,1), (0,0), (1,1), (1,0). Returns null when every
        /// cell within the current dimensions is occupied.
        /// </summary>
        public UeVirtualViewport AddViewport(Cameras.UeCamera camera)
        {
            for (int x = 0; x < mXDimension; x++)
            {
                for (int y = mYDimension - 1; y >= 0; y--)
                {
                    if (mViewportGrid[y][x] == null)
                    {
                        UnleashedEngine.Instance.GetLogger().LogInfo("Creating virtual viewport in X=" + x + ", Y=" + y);
                        UeVirtualViewport newViewport = new UeVirtualViewport(camera)
                                                            {
                                                                XPosition = x,
                                                                YPosition = y
                                                            };
                        
                        // The column count becomes the highest used column plus one.
                        if ((x+1) >= mXSlots)
                            mXSlots = (x+1);
                        // The row count is measured from the bottom row. For example, on a 2 by 2
                        // grid y=1 gives 1 row and y=0 gives 2 rows.
                        if((mYDimension-y) >= mYSlots)
                            mYSlots = (mYDimension - y);

                        newViewport.OriginalAspectRatio = mEngine.GetGraphicsViewPort().AspectRatio;
                        Viewports.Add(newViewport);
                        mViewportGrid[y][x] = newViewport;
                        SplitViewports();
                        return newViewport;
                    }
                }
            }
            return null;
        }

        private void SplitViewports()
        {
            // Viewport is a struct, so these edits change only this local copy, not the reference
            // viewport.
            Viewport newViewport = mReferenceViewport;
            if (mXSlots > 0)
                newViewport.Width = mReferenceViewport.Width / mXSlots;
            if (mYSlots > 0)
                newViewport.Height = mReferenceViewport.Height / mYSlots;

            UnleashedEngine.Instance.GetLogger().LogInfo("Ratio for viewports is : " + mXSlots + " / " + mYSlots);

            foreach (UeVirtualViewport vport in Viewports)
            {
                vport.UpdateAspectRatio(mXSlots, mYSlots);
                UnleashedEngine.Instance.GetLogger().LogInfo("\tUpdating position for viewport [" + vport.YPosition + "][" + vport.XPosition + "]");

                Viewport PortView = newViewport;
                PortView.X = vport.XPosition * newViewport.Width;
                // With a single viewport, Y keeps the reference viewport's Y rather than being
                // derived from the grid row.
                if (Viewports.Count > 1)
                {
                    // For example, with a 1280 by 720 reference and two viewports stacked in
                    // column 0, the height is 360; the first viewport (row 1) gets Y=360 and the
                    // second (row 0) gets Y=0.
                    PortView.Y = vport.YPosition * newViewport.Height;
                }
                vport.DeviceViewport = PortView;
            }
        }

        private void UnsplitViewport(UeVirtualViewport viewport)
        {
            Viewports.Remove(viewport);
            for (int i = 0; i < mYDimension; i++)
            {
                for (int j = 0; j < mXDimension; j++)
                {
                    // Matching uses Equals, and every matching cell is cleared.
                    if (mViewportGrid[i][j] != null && mViewportGrid[i][j].Equals(viewport))
                    {
                        mViewportGrid[i][j] = null;
                    }
                }
            }
            
            RearrangeViewportsInGrid();
        }

        /// <summary>
        /// The stored dimensions change and the grid arrays grow to fit them when the new values
        /// are larger; existing cells keep their viewports.
        /// </summary>
        public void SetDimensions(int x_slots, int y_slots)
        {
            mXDimension = x_slots;
            mYDimension = y_slots;
            // The grid only grows. Smaller values keep the existing rows and columns, but later
            // loops over mXDimension and mYDimension no longer reach them.
            if (mYDimension > mViewportGrid.Length)
                Array.Resize(ref mViewportGrid, mYDimension);
            for (int y = 0; y < mViewportGrid.Length; y++)
            {
                // Rows added by Array.Resize start as null and are created here at the new width.
                if (mViewportGrid[y] == null)
                    mViewportGrid[y] = new UeVirtualViewport[mXDimension];
                else if (mXDimension > mViewportGrid[y].Length)
                    Array.Resize(ref mViewportGrid[y], mXDimension);
            }
            RearrangeViewportsInGrid();
        }

        private void RearrangeViewportsInGrid()
        {
        }

        /// <summary>
        /// Empties the list and the cells within the current dimensions, restores the 2 by 2
        /// defaults with no used slots, and puts the device back on the reference viewport.
        /// </summary>
        public void ClearViewports()
        {
            Viewports.Clear();
            for (int i = 0; i < mYDimension; i++)
            {
                for (int j = 0; j < mXDimension; j++)
                {
                    mViewportGrid[i][j] = null;
                }
            }
            mXDimension = 2;
            mYDimension = 2;
            mXSlots = 0;
            mYSlots = 0;
            UnleashedEngine.Instance.SetViewPort(mReferenceViewport);
        }

        /// <summary>
        /// Sets the slot counts to the highest occupied column and row plus one. For example, a
        /// single viewport at x=1, y=0 gives 2 columns and 1 row, and an empty grid gives 1 and 1.
        /// </summary>
        private void RecalculateDimensions()
        {
            int newX = 0, newY = 0;

            for (int y = 0; y < mYDimension; y++)
            {
                for (int x = 0; x < mXDimension; x++)
                {
                    if (mViewportGrid[y][x] != null)
                    {
                        if (x >= newX)
                            newX = x;
                        if(y >= newY)
                            newY = y;
                    }
                }
            }
            mXSlots = newX + 1;
            mYSlots = newY + 1;
        }
        public static void RestoreViewport()
        {
            UnleashedEngine.Instance.SetViewPort(mReferenceViewport);
        }

        /// <summary>
        /// Copies the point's X and Y into a Vector2 without scaling.
        /// </summary>
        internal Vector2 CalculateRealExtendedViewportDimensions(Point extendedViewportDim)
        {
            return new Vector2(extendedViewportDim.X, extendedViewportDim.Y);
        }
    }
}
