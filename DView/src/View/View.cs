/*
 * Keeps the list of objects one view draws, works out where content goes on screen, and renders
 * it. Changes go through Update, which claims the inUpdate flag atomically, runs the action, then
 * clears the flag and sets NeedsRedraw. While the flag is set, DrawView returns at once and
 * GetDrawingObjectsSnapshot hands back the last copied array. Add, Clear and Replace take
 * DrawingLock themselves. Initialize, SizeChanged, SetContentDimensions and RecalculateLayout all
 * rebuild DisplayRect through UpdateDisplayRect.
 */
using DView.Drawing;
using DView.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DView.View
{
    public class View : IView
    {
        /// <summary>
        /// Set true on construction and by every method here that changes content or layout.
        /// Nothing in this class clears it.
        /// </summary>
        public volatile bool NeedsRedraw;
        public bool NeedsUpdate { get; set; }
        public List<IViewObject> DrawingObjects { get; }
        public int DrawingObjectCount
        {
            get { lock (DrawingLock) return DrawingObjects.Count; }
        }

        /// <summary>
        /// Internal, so other code in the assembly can hold the same lock while it works on
        /// DrawingObjects.
        /// </summary>
        internal readonly object DrawingLock = new();
        /// <summary>
        /// Starts as an empty array, so a snapshot requested during an update, before any copy has
        /// been taken, yields no objects.
        /// </summary>
        private volatile IViewObject[] _lastValidSnapshot = Array.Empty<IViewObject>();
        /// <summary>
        /// Backed by an int so that Update can claim it with Interlocked.CompareExchange.
        /// </summary>
        internal bool IsInUpdate
        {
            get { return inUpdate != 0; }
            private set { inUpdate = value ? 1 : 0; }
        }
        private int inUpdate;
        /// <summary>
        /// Fixed when the view is built, and ForceNoStretch can override it at any time.
        /// </summary>
        private bool StretchView { get; }
        public bool ForceNoStretch { get; set; }
        private DColor ContentBorderColor { get; set; } = DColor.Empty;
        private int ContentBorderWidth { get; set; } = 0;
        private DBorder Border { get; set; } = DBorder.Empty;
        /// <summary>
        /// Called on every layout pass. A null delegate or a null result both mean no border.
        /// </summary>
        public Func<View, DBorder> UpdateBorder { private get; set; }
        public Func<DRect, DRect> ScreenTransform { get; set; }
        public DColor BackgroundColor { get; set; } = DColors.White;
        /// <summary>
        /// True clears the whole surface with the background colour, while false fills only
        /// ViewDimensions.
        /// </summary>
        public bool OwnsSurface { get; set; } = true;

        public View(bool stretchAnsicht)
        {
            DrawingObjects = new List<IViewObject>();
            StretchView = stretchAnsicht;
            NeedsRedraw = true;
        }

        public DRect DisplayRect { get; private set; }
        public DRect ViewDimensions { get; set; }
        public DRect ContentDimensions { get; set; }

        public event EventHandler ViewChanged;
        protected void OnViewChanged()
        {
            ViewChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// During an update it returns the previous copy without locking, so drawing never waits on
        /// a long update. Otherwise it copies the list under the lock and keeps that copy.
        /// </summary>
        public IViewObject[] GetDrawingObjectsSnapshot()
        {
            if (IsInUpdate)
                return _lastValidSnapshot;

            lock (DrawingLock)
            {
                _lastValidSnapshot = DrawingObjects.ToArray();
                return _lastValidSnapshot;
            }
        }

        /// <summary>
        /// Draws nothing before a size is known or while an update runs. Objects are drawn in list
        /// order, so later ones paint over earlier ones, and the border goes on top.
        /// </summary>
        public void DrawView(IDrawing drawing)
        {
            if (IsInUpdate || ViewDimensions == null)
                return;

            DrawBackground(drawing);
            var snapshot = GetDrawingObjectsSnapshot();
            foreach (var item in snapshot)
            {
                item.GetRenderer().Render(drawing, this);
            }
            DrawContentBorder(drawing);
        }

        internal void DrawBackground(IDrawing drawing)
        {
            if (OwnsSurface)
            {
                drawing.Clear(BackgroundColor);
                return;
            }
            drawing.DrawRect(ViewDimensions, BackgroundColor);
        }

        /// <summary>
        /// Strokes the border around DisplayRect only when its width is positive.
        /// </summary>
        internal void DrawContentBorder(IDrawing drawing)
        {
            if (ContentBorderWidth > 0)
            {
                drawing.DrawRect(DisplayRect,
                    new DPaint
                    {
                        Color = ContentBorderColor,
                        StrokeCap = DStrokeCap.Round,
                        StrokeWidth = ContentBorderWidth,
                        Style = DPaintStyle.Stroke,
                    });
            }
        }

        public void SetBackground(DColor background)
        {
            BackgroundColor = background;
        }

        public void SetContentBorderColor(DColor borderColor)
        {
            ContentBorderColor = borderColor;
        }

        public void SetContentBorderWidth(int width)
        {
            ContentBorderWidth = width;
        }

        /// <summary>
        /// Waits by polling until no other update is running; the check and the set are one atomic
        /// step. The finally block resets the flag even if the action throws.
        /// </summary>
        public async Task Update(Action<View> action)
        {
            // The flag is set to 1 only if it was 0; otherwise the method polls every 10 ms until
            // the other update finishes.
            while (Interlocked.CompareExchange(ref inUpdate, 1, 0) != 0)
            {
                await Task.Delay(10);
            }

            IsInUpdate = true;
            try
            {
                // The lock is reentrant for the calling thread, so the action may call Add, Clear
                // or Replace, while other threads' calls wait until the action ends.
                lock (DrawingLock)
                {
                    action?.Invoke(this);
                }
            }
            finally
            {
                IsInUpdate = false;
                NeedsRedraw = true;
            }
        }

        /// <summary>
        /// No DrawingLock is held here, because C# does not allow await inside a lock block. Add,
        /// Clear and Replace from other threads are therefore guarded only by their own locks.
        /// </summary>
        public async Task Update(Func<View, Task> asyncAction)
        {
            while (Interlocked.CompareExchange(ref inUpdate, 1, 0) != 0)
            {
                await Task.Delay(10);
            }

            IsInUpdate = true;
            try
            {
                await asyncAction(this);
            }
            finally
            {
                IsInUpdate = false;
                NeedsRedraw = true;
            }
        }

        /// <summary>
        /// Must run before DrawView draws anything, since it sets the ViewDimensions that DrawView
        /// checks.
        /// </summary>
        public void Initialize(DRect dimensions, bool forceNoStretch)
        {
            ViewDimensions = dimensions;
            ForceNoStretch = forceNoStretch;
            UpdateDisplayRect();
        }

        public void SizeChanged(DRect displayRect)
        {
            ViewDimensions = displayRect;
            UpdateDisplayRect();
            NeedsRedraw = true;
        }

        public void SetContentDimensions(DRect contentRect)
        {
            ContentDimensions = contentRect;
            UpdateDisplayRect();
            NeedsRedraw = true;
        }

        public void RecalculateLayout()
        {
            UpdateDisplayRect();
        }

        /// <summary>
        /// ContentDimensions, when present, is the shape to place, otherwise the view itself is. It
        /// is placed into the view bounds after the border is removed and the optional
        /// ScreenTransform is applied. For example, an 800x600 view at 0,0 with a left and right
        /// border of 10 gives bounds from x 10 to 790.
        /// </summary>
        private void UpdateDisplayRect()
        {
            DRect displayBase = null;
            if (ContentDimensions != null)
                displayBase = ContentDimensions;
            else if (ViewDimensions != null)
                displayBase = ViewDimensions;

            if (displayBase == null || ViewDimensions == null) return;

            // A new rectangle, so that the border adjustments below do not change ViewDimensions
            // itself.
            var vbounds = new DRect(ViewDimensions.Left, ViewDimensions.Top,
                                    ViewDimensions.Right, ViewDimensions.Bottom);

            Border = UpdateBorder?.Invoke(this) ?? DBorder.Empty;
            var right = vbounds.Right - Border.Right;
            var bottom = vbounds.Bottom - Border.Bottom;
            vbounds.Left = Math.Max(Border.Left, vbounds.Left);
            vbounds.Top = Math.Max(Border.Top, vbounds.Top);
            vbounds.Right = Math.Min(right, vbounds.Right);
            vbounds.Bottom = Math.Min(bottom, vbounds.Bottom);

            if (ScreenTransform != null)
                vbounds = ScreenTransform(vbounds);

            // Stretch mode passes the content base and bounds to ViewHelper.GetCoverRect.
            // Otherwise, or when ForceNoStretch is set, it uses GetFitRect.
            if (StretchView && !ForceNoStretch)
            {
                DisplayRect = ViewHelper.GetCoverRect(displayBase, vbounds);
                return;
            }

            DisplayRect = ViewHelper.GetFitRect(displayBase, vbounds);
        }

        /// <summary>
        /// Returns the input unchanged with no active lines and both snap flags false.
        /// </summary>
        public SnapResult SnapCoords(RelativeCords coords)
        {
            return new SnapResult { SnappedCoords = coords, ActiveLines = new System.Collections.Generic.List<SnapLine>(), SnappedX = false, SnappedY = false };
        }
        /// <summary>
        /// Null objects and objects already in the list are ignored, and only a real addition sets
        /// NeedsRedraw.
        /// </summary>
        public void Add(IViewObject displayObject)
        {
            if (displayObject == null)
                return;

            lock (DrawingLock)
            {
                if (!DrawingObjects.Contains(displayObject))
                {
                    DrawingObjects.Add(displayObject);
                    if (DrawingObjects.Count == 3)
                        Console.WriteLine();
                }
                else
                    return;
            }

            NeedsRedraw = true;

            return;
        }

        public void Clear()
        {
            lock (DrawingLock)
            {
                DrawingObjects.Clear();
            }
            NeedsRedraw = true;
        }

        /// <summary>
        /// Raises ViewChanged only and leaves NeedsRedraw unchanged.
        /// </summary>
        public void RefreshView()
        {
            OnViewChanged();
        }

        /// <summary>
        /// Removes the first match and appends the new object at the end, so it is drawn last. If
        /// the old object is missing, the new one is still added, without Add's duplicate check.
        /// </summary>
        public void Replace(IViewObject existingObj, IViewObject newObj)
        {
            lock (DrawingLock)
            {
                if (existingObj != null)
                    DrawingObjects.Remove(existingObj);
                if (newObj != null)
                    DrawingObjects.Add(newObj);
            }
            NeedsRedraw = true;
        }
    }
}
