/*
 * Adds design-time editing on top of the editor view: object and grid snapping, a selection that
 * survives clicks on the background, and a target monitor format that frames the content through a
 * screen transform and an overlay. Mouse events from the state manager reach its own handlers,
 * which act on drag, drop and selection only in edit mode. Each drag step rebuilds the snap guides
 * from the current objects before the dragged object moves, and a drop clears them. SnapCoords
 * merges the two guides per axis, and DrawView paints the grid and active snap lines over the
 * rendered objects.
 */
using DView.Drawing;
using System.Collections.Generic;
using System.Reflection;

namespace DView.View
{
    public class DesignView : EditorView
    {
        private bool _gridSnapEnabled;

        /// <summary>
        /// Cached selection, set by OnSelect or lazily by ResolveSelectedObject; once set it is
        /// only replaced by a later selection.
        /// </summary>
        private IViewObject SelectedObject { get; set; }

        public TargetMonitorFormatEditor TargetFormatEditor { get; } = new TargetMonitorFormatEditor();

        public bool GridSnapEnabled
        {
            get => _gridSnapEnabled;
            set
            {
                _gridSnapEnabled = value;
                // Turning the grid off clears its guide, so no stale grid lines remain to be drawn
                // or snapped to.
                if (!value)
                {
                    GridSnapGuide.Clear();
                }
            }
        }

        private SnapLineGuide SnapGuide { get; } = new SnapLineGuide();

        private SnapLineGuide GridSnapGuide { get; } = new SnapLineGuide();

        public bool SnapEnabled { get; set; } = true;

        public DesignView(IHitRegionDetector hitRegionDetector, IObjectStateManager objectStateManager, bool stretchAnsicht)
            : base(hitRegionDetector, objectStateManager, stretchAnsicht)
        {
            // The transform reads View.ViewDimensions and ForceNoStretch at each call, so later
            // size or stretch changes apply without reassigning it.
            View.ScreenTransform = screen => TargetFormatEditor.AdjustScreen(screen, View.ViewDimensions, View.ForceNoStretch);
        }

        public override SnapResult SnapCoords(RelativeCords coords)
        {
            if (!SnapEnabled && !GridSnapEnabled)
            {
                return new SnapResult
                {
                    SnappedCoords = coords,
                    ActiveLines = new List<SnapLine>(),
                    SnappedX = false,
                    SnappedY = false,
                };
            }

            var result = new SnapResult
            {
                SnappedCoords = new RelativeCords { X = coords.X, Y = coords.Y },
                ActiveLines = new List<SnapLine>(),
                SnappedX = false,
                SnappedY = false
            };

            if (SnapEnabled)
            {
                result = SnapGuide.Snap(coords);
            }

            // Object edges take priority and the grid only fills an axis the object guide left
            // unsnapped. Example: the object guide snaps X only and the grid snaps both, so X
            // comes from the object edge, Y from the grid, and only the grid's horizontal lines
            // are added.
            if (GridSnapEnabled)
            {
                var gridResult = GridSnapGuide.Snap(coords);

                if (!result.SnappedX && gridResult.SnappedX)
                {
                    result.SnappedCoords.X = gridResult.SnappedCoords.X;
                    result.SnappedX = true;
                    // Vertical grid lines are the ones that fix X, so only those are reported for
                    // the X axis.
                    result.ActiveLines.AddRange(gridResult.ActiveLines.FindAll(l => !l.IsHorizontal));
                }

                if (!result.SnappedY && gridResult.SnappedY)
                {
                    result.SnappedCoords.Y = gridResult.SnappedCoords.Y;
                    result.SnappedY = true;
                    result.ActiveLines.AddRange(gridResult.ActiveLines.FindAll(l => l.IsHorizontal));
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds both guides from scratch; the object being dragged offers only its own
        /// element's edges, while every other object adds its full snap edges.
        /// </summary>
        private void CollectSnapEdges(IViewObject activeObject)
        {
            SnapGuide.Clear();
            GridSnapGuide.Clear();

            // Without a non-empty display rect there is nothing to place edges in, so both guides
            // stay empty.
            if (View.DisplayRect == null || View.DisplayRect.IsEmpty)
            {
                return;
            }

            // SnapGuide — collects from all objects
            if (SnapEnabled)
            {
                foreach (var obj in View.GetDrawingObjectsSnapshot())
                {
                    if (obj == activeObject)
                    {
                        obj.AddOwnSnapEdges(SnapGuide, View.DisplayRect);
                    }
                    else
                    {
                        obj.AddSnapEdges(SnapGuide, View.DisplayRect);
                    }
                }
            }

            // GridSnapGuide — adds grid lines
            if (GridSnapEnabled)
            {
                // The spacing matches the one DrawView passes to DrawGrid, so the drawn grid lines
                // coincide with the lines that are snapped to.
                GridSnapGuide.PopulateGrid(0.02f);
            }
        }

        public void SetTargetMonitorFormat(TargetMonitorFormat format)
        {
            TargetFormatEditor.Format = format;
            // Relayout makes the new format's framing apply to the content at once.
            View.RecalculateLayout();
        }

        /// <summary>
        /// Does not call the base implementation, so the handlers of EditorView and InteractiveView
        /// are not attached for this class; every handler it needs is subscribed here.
        /// </summary>
        protected override void InitializeObjectStateManager()
        {
            ObjectStateManager.OnEnter += (s, o) =>
            {
                o.HitObject.Enter(o.MouseStop, this);
            };

            ObjectStateManager.OnLeave += (s, o) =>
            {
                o.HitObject.Leave(o.MouseStop, this);
            };

            ObjectStateManager.OnHover += (s, o) =>
            {
                o.HitObject.Hover(o.MouseStop, this);
            };

            ObjectStateManager.OnClick += (s, o) =>
            {
                o.HitObject.Click(o.MouseStop, this);
            };

            ObjectStateManager.OnDoubleClick += (s, o) =>
            {
                o.HitObject.DoubleClick(o.MouseStop, this);
            };

            ObjectStateManager.OnDrag += (s, o) =>
            {
                if (!o.MouseStop.IsInEditMode)
                {
                    return;
                }

                // Snap edges are collected again on every drag step so they reflect where the
                // other objects are now, before the dragged object moves.
                if (SnapEnabled || GridSnapEnabled)
                {
                    CollectSnapEdges(o.HitObject);
                }

                o.HitObject.Drag(o.MouseDrag, o.MouseStop, this);
            };

            ObjectStateManager.OnDrop += (s, o) =>
            {
                if (!o.MouseStop.IsInEditMode)
                {
                    return;
                }

                // Clearing the guides before the drop removes the snap lines from the next draw.
                SnapGuide.Clear();
                GridSnapGuide.Clear();
                o.HitObject.Drop(o.MouseStop, this);
            };

            ObjectStateManager.OnOutsideClick += (s, e) =>
            {
                // An outside click keeps the current selection: the selected object is told of the
                // click and announced again, and null is raised only when there is no selection.
                if (e.MouseStop.IsInEditMode)
                {
                    var selected = ResolveSelectedObject();
                    if (selected != null)
                    {
                        selected.OutsideClick(e.MouseStop, this);
                        OnObjectSelected(selected);
                    }
                    else
                    {
                        OnObjectSelected(null);
                    }
                }
            };

            ObjectStateManager.OnSelect += (s, e) =>
            {
                if (!e.MouseStop.IsInEditMode)
                {
                    return;
                }

                var selected = ResolveSelectedObject();
                // A press on the background object while something else is selected is handled as
                // an outside click, so the selection stays instead of moving to the background.
                if (selected != null && e.HitObject != selected && IsBackgroundHitObject(e.HitObject))
                {
                    selected.OutsideClick(e.MouseStop, this);
                    OnObjectSelected(selected);
                    return;
                }

                e.HitObject.Select(e.MouseStop, this);
                SelectedObject = e.HitObject;
                OnObjectSelected(e.HitObject);
            };
        }

        /// <summary>
        /// Returns the cached selection, or else the first drawn object whose DrawStyle reads
        /// Editmode and caches it; null when neither exists.
        /// </summary>
        private IViewObject ResolveSelectedObject()
        {
            if (SelectedObject != null)
            {
                return SelectedObject;
            }

            foreach (var obj in View.GetDrawingObjectsSnapshot())
            {
                if (IsEditModeObject(obj))
                {
                    SelectedObject = obj;
                    return obj;
                }
            }

            return null;
        }

        private static bool IsBackgroundHitObject(IViewObject hitObject)
        {
            // Matches by type name only; a null hit object yields false.
            return string.Equals(hitObject?.GetType().Name, "AnsichtObject", System.StringComparison.Ordinal);
        }

        private static bool IsEditModeObject(IViewObject viewObject)
        {
            // Reflection avoids depending on a concrete type; a missing property or a null value
            // makes the result false.
            var drawStyle = viewObject?.GetType().GetProperty("DrawStyle")?.GetValue(viewObject)?.ToString();
            return string.Equals(drawStyle, "Editmode", System.StringComparison.Ordinal);
        }

        public override void DrawView(IDrawing drawing, bool isInEditMode)
        {
            // With a target format active and a non-empty frame, the surface is first cleared to
            // grey before the base draw paints the view.
            if (drawing != null && TargetFormatEditor.Format != TargetMonitorFormat.None && !TargetFormatEditor.FormatRect.IsEmpty)
            {
                drawing.Clear(new DColor(180, 180, 180, 255));
            }

            base.DrawView(drawing, isInEditMode);

            if (isInEditMode && drawing != null && View.DisplayRect != null && !View.DisplayRect.IsEmpty)
            {
                // Grid and snap lines are drawn after the objects so they lie on top, and only in
                // edit mode.
                if (GridSnapEnabled)
                {
                    SnapLineGuide.DrawGrid(drawing, View.DisplayRect, 0.02f);
                    GridSnapGuide.DrawSnapLines(drawing, View.DisplayRect);
                }

                if (SnapEnabled)
                {
                    SnapGuide.DrawSnapLines(drawing, View.DisplayRect);
                }
            }

            if (drawing != null)
            {
                TargetFormatEditor.DrawOverlay(drawing, View.ViewDimensions);
            }
        }
    }
}
