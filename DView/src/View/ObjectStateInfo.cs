/*
 * Bundles the press, previous drag and current mouse snapshots with the hit object for state
 * manager events.
 */
namespace DView.View
{
    public class ObjectStateInfo
    {
        public MouseEventInfo MouseStart { get; set; }

        public MouseEventInfo MouseDrag { get; set; }

        public MouseEventInfo MouseStop { get; set; }

        public IViewObject HitObject { get; set; }


        public ObjectStateInfo()
        {
        }

        /// <summary>
        /// A single event fills all three snapshots, as for enter, leave and hover.
        /// </summary>
        public ObjectStateInfo(MouseEventInfo mouseInfo, IViewObject hitObject)
        {
            MouseStart = mouseInfo;
            MouseDrag = mouseInfo;
            MouseStop = mouseInfo;
            HitObject = hitObject;
        }
    }
}
