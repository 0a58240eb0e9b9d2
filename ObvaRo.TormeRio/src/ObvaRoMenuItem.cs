using System.Windows.Forms;

namespace ObvaRo.TormeRio
{
    /// <summary>
    /// A menu item for one ObvaRo, named after its location.
    /// </summary>
    public class ObvaRoMenuItem : MenuItem
    {
        public ObvaRoMenuItem(LocationInfo locationInfo) : base(locationInfo.ToString())
        {
            LocationInfo = locationInfo;
        }

        public LocationInfo LocationInfo { get; private set; }
    }
}
