using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace 边缘网关lite版配置工具.FUNC
{
    public class GetIconFunc
    {
        public static ImageSource GetIcon(string fileName)
        {
            // fileName must name an existing file, and the bitmap keeps the icon's own size. The
            // bitmap holds a copy, so the icon and its handle are released before returning.
            var icon = System.Drawing.Icon.ExtractAssociatedIcon(fileName);
            var source = Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                new System.Windows.Int32Rect(0, 0, icon.Width, icon.Height),
                BitmapSizeOptions.FromEmptyOptions());
            icon.Dispose();
            return source;
        }
    }
}
