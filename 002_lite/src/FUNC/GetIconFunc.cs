using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace 边缘网关lite版配置工具.FUNC
{
    public class GetIconFunc
    {
        public static ImageSource GetIcon(string fileName)
        {
            // fileName must name an existing file, and the bitmap keeps the icon's own size.
            var icon = System.Drawing.Icon.ExtractAssociatedIcon(fileName);
            return Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                new System.Windows.Int32Rect(0, 0, icon.Width, icon.Height),
                BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
