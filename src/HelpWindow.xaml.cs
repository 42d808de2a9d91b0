/*
 * Shows every image resource whose name starts with "presen_" as a stack of help pages. The
 * constructor finds these images by reflection over the resource class's static properties and
 * sorts them by name with an ordinal comparison. With that comparison, "presen_10" sorts before
 * "presen_9", so the page order depends on how the names are padded. Each Bitmap becomes a WPF
 * image in stackPanelPages.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace PresenSota
{
    /// <summary>
    /// HelpWindow.xaml の相互作用ロジック．ヘルプのページ（presen_02 ～ presen_34）を順に表示する
    /// </summary>
    public partial class HelpWindow : Window
    {
        /// <summary>
        /// GetHbitmap creates a GDI object that the garbage collector does not free, so each handle
        /// is released with this call in the finally block, even if building the image throws.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public HelpWindow()
        {
            InitializeComponent();

            var pages = typeof(PresenSota.Properties.Resources).GetProperties()
                .Where(p => p.Name.StartsWith("presen_"))
                .OrderBy(p => p.Name, StringComparer.Ordinal);
            foreach (var page in pages)
            {
                IntPtr hBitmap = ((Bitmap)page.GetValue(null)).GetHbitmap();
                try
                {
                    this.stackPanelPages.Children.Add(new System.Windows.Controls.Image
                    {
                        Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()),
                        Stretch = System.Windows.Media.Stretch.None,
                    });
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
        }
    }
}
