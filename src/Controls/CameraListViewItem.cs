using System.Windows.Forms;

namespace ObleNex.IQPhoenix.Controls
{
    /// <summary>
    /// A row of the camera list. While a camera is associated, the row follows the camera's
    /// uptime; setting AssociatedCamera to null releases the camera.
    /// </summary>
    public class CameraListViewItem : ListViewItem
    {
        private Camera associatedCamera;

        public CameraListViewItem(string text)
            : base(text)
        {
        }

        public Camera AssociatedCamera
        {
            get { return associatedCamera; }
            set
            {
                if (object.ReferenceEquals(associatedCamera, value))
                {
                    return;
                }
                if (associatedCamera != null)
                {
                    associatedCamera.RemoveUptimeRefresheCallback(OnUptimeRefreshed);
                }
                associatedCamera = value;
                if (associatedCamera != null)
                {
                    associatedCamera.AddUptimeRefreshedCallback(OnUptimeRefreshed);
                }
            }
        }

        /// <summary>
        /// Raised on the camera's timer thread; the list view marshals the refresh to the UI
        /// thread.
        /// </summary>
        private void OnUptimeRefreshed(string uptime)
        {
            CameraListView listView = ListView as CameraListView;
            Camera camera = associatedCamera;
            if (listView != null && camera != null)
            {
                listView.RefreshCameraProperties(camera);
            }
        }
    }

    /// <summary>
    /// A row standing for a group node.
    /// </summary>
    public class CameraGrouplistViewItem : CameraListViewItem
    {
        private CameraTreeNodeGroup associatedGrpNode;

        public CameraGrouplistViewItem(string text, CameraTreeNodeGroup groupNode)
            : base(text)
        {
            AssociatedGrpNode = groupNode;
        }

        /// <summary>
        /// The group node keeps a link back to its row, so a rename shows in the list.
        /// </summary>
        public CameraTreeNodeGroup AssociatedGrpNode
        {
            get { return associatedGrpNode; }
            set
            {
                associatedGrpNode = value;
                if (value != null)
                {
                    value.AssociateListViewItem = this;
                }
            }
        }
    }

    /// <summary>
    /// A row standing for a product family node.
    /// </summary>
    public class CameraFamilyListViewItem : CameraListViewItem
    {
        public CameraFamilyListViewItem(string text, CameraTreeNodeFamily familyNode)
            : base(text)
        {
            AssociatedFamilyNode = familyNode;
        }

        public CameraTreeNodeFamily AssociatedFamilyNode { get; private set; }
    }
}
