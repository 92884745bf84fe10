/*
 * Wraps a View and makes it interactive: most members forward to the wrapped View, while mouse
 * input goes through the hit region detector, which finds the object under the pointer, to the
 * object state manager, whose events are wired back to that object's handlers. Each draw resets
 * and refills the detector's hit regions, so hit testing follows what was last drawn. Subclasses
 * extend the event wiring by overriding InitializeObjectStateManager.
 */
using DView.Drawing;
using System;
using System.Threading.Tasks;

namespace DView.View
{
    public class InteractiveView : IView
    {
        public View View { get; }

        protected IHitRegionDetector HitRegionDetector { get; }
        protected IObjectStateManager ObjectStateManager { get; private set; }


        public InteractiveView(IHitRegionDetector hitRegionDetector, IObjectStateManager objectStateManager, bool stretchAnsicht)
        {
            this.HitRegionDetector = hitRegionDetector;
            this.ObjectStateManager = objectStateManager;
            View = new View(stretchAnsicht);

            // This virtual call runs before any subclass constructor body, so an override can rely
            // only on field initializers and on what this constructor has set.
            this.InitializeObjectStateManager();
        }

        public void SetObjectStateManager(IObjectStateManager newManager)
        {
            ObjectStateManager = newManager;
            // Subscribes the handlers, including any subclass override, on the new manager.
            InitializeObjectStateManager();
        }

        public DRect? DisplayRect => View.DisplayRect;

        public DRect? ViewDimensions
        {
            get => View.ViewDimensions;
            set => View.ViewDimensions = value;
        }

        public DColor? BackgroundColor
        {
            get => View.BackgroundColor;
            set => View.BackgroundColor = value;
        }

        public void Add(IViewObject displayObject)
        {
            View.Add(displayObject);
        }

        public void Replace(IViewObject existingObj, IViewObject newObj)
        {
            View.Replace(existingObj, newObj);
        }

        public void Clear()
        {
            View.Clear();
        }

        public void RefreshView()
        {
            View.RefreshView();
        }

        public virtual SnapResult SnapCoords(RelativeCords coords)
        {
            return View.SnapCoords(coords);
        }

        public event EventHandler ViewChanged
        {
            add => View.ViewChanged += value;
            remove => View.ViewChanged -= value;
        }

        public bool NeedsUpdate
        {
            get => View.NeedsUpdate;
            set => View.NeedsUpdate = value;
        }

        public bool NeedsRedraw
        {
            get => View.NeedsRedraw;
            set => View.NeedsRedraw = value;
        }

        public Func<DView.View.View, DView.Drawing.DBorder>? UpdateBorder { set => View.UpdateBorder = value; }

        public void Initialize(DRect dimensions, bool forceNoStretch)
        {
            View.Initialize(dimensions, forceNoStretch);
        }

        public void SizeChanged(DRect displayRect)
        {
            View.SizeChanged(displayRect);
        }

        public void SetContentDimensions(DView.Drawing.DRect contentRect)
        {
            View.SetContentDimensions(contentRect);
        }

        public async Task Update(Action<View> action)
        {
            await View.Update(action);
        }

        public async Task Update(Func<View, Task> asyncAction)
        {
            await View.Update(asyncAction);
        }

        private IViewObject GetHitObject(MouseEventInfo info)
        {
            // Hit testing uses only the pointer position, against the regions recorded by the last
            // DrawView.
            return HitRegionDetector!.GetHitObject(info.MousePoint);
        }

        public void MouseUp(MouseEventInfo info)
        {
            var hitObject = GetHitObject(info);
            ObjectStateManager.MouseUp(info, hitObject);
        }

        public void MouseDown(MouseEventInfo info)
        {
            var hitObject = GetHitObject(info);
            ObjectStateManager.MouseDown(info, hitObject);
        }

        public void MouseMove(MouseEventInfo info)
        {
            var hitObject = GetHitObject(info);
            ObjectStateManager.MouseMove(info, hitObject);
        }

        /// <summary>
        /// Each handler forwards the manager's event to the object in the event info, passing the
        /// stop snapshot and this view.
        /// </summary>
        protected virtual void InitializeObjectStateManager()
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

            ObjectStateManager.OnOutsideClick += (s, o) =>
            {
            };
        }


        public virtual void DrawView(IDrawing drawing, bool isInEditMode)
        {
            // Without view dimensions neither hit regions nor renders are updated.
            if (View.ViewDimensions == null) return;

            View.DrawBackground(drawing);

            // Hit regions are cleared for the current dimensions and rebuilt below, so objects
            // removed since the last draw can no longer be hit.
            HitRegionDetector.Reset(View.ViewDimensions);

            // One snapshot serves both passes, so hit regions and rendering cover the same objects
            // even if the list changes meanwhile.
            var objects = View.GetDrawingObjectsSnapshot();

            // All hit regions are recorded before any rendering starts.
            foreach (IViewObject viewObj in objects)
            {
                IRenderer renderer = viewObj.GetRenderer();
                HitRegionDetector.RenderHitRegion(viewObj, renderer, this);
            }

            foreach (IViewObject viewObj in objects)
            {
                var r = viewObj.GetRenderer();

                r.Render(drawing, this);
            }

            // The content border is drawn after the objects, on top of them.
            View.DrawContentBorder(drawing);
        }
    }
}
