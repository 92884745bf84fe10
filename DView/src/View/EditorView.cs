/*
 * Adds selection notifications to the interactive view: its handlers forward drag and drop to the
 * hit object, pass selection to it, and raise ObjectSelected, with null after an outside click.
 */
using System;

namespace DView.View
{
    public class EditorView : InteractiveView
    {
        public EditorView(IHitRegionDetector hitRegionDetector, IObjectStateManager objectStateManager, bool stretchAnsicht)
            : base(hitRegionDetector, objectStateManager, stretchAnsicht)
        {
        }

        public event EventHandler<IViewObject>? ObjectSelected;

        protected void OnObjectSelected(IViewObject obj)
        {
            ObjectSelected?.Invoke(this, obj);
        }

        public event EventHandler<IViewObject>? ObjectUnselected;

        protected void OnObjectUnselected(IViewObject obj)
        {
            ObjectUnselected?.Invoke(this, obj);
        }

        protected override void InitializeObjectStateManager()
        {
            // The base handlers are attached first, so enter, leave, hover and click routing stays
            // in place beneath these.
            base.InitializeObjectStateManager();

            ObjectStateManager.OnDrag += (s, o) =>
            {
                o.HitObject.Drag(o.MouseDrag, o.MouseStop, this);
            };

            ObjectStateManager.OnDrop += (s, o) =>
            {
                o.HitObject.Drop(o.MouseStop, this);
            };

            ObjectStateManager.OnOutsideClick += ObjectStateManager_OnOutsideClick;
            ObjectStateManager.OnSelect += ObjectStateManager_OnSelect;
        }

        private void ObjectStateManager_OnOutsideClick(object sender, ObjectStateInfo e)
        {
            // Null tells ObjectSelected subscribers that nothing is selected.
            OnObjectSelected(null);
        }

        private void ObjectStateManager_OnSelect(object sender, ObjectStateInfo e)
        {
            // Select runs on the object before listeners are notified.
            e.HitObject.Select(e.MouseStop, this);
            OnObjectSelected(e.HitObject);
        }
    }
}
