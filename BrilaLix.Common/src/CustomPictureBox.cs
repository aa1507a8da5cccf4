using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace BrilaLix.Common
{
    /// <summary>
    /// An image named by ImageName: a file of the client's Assets folder (name without ".png") or
    /// a full path. A missing image shows nothing.
    /// </summary>
    public class CustomPictureBox : Image
    {
        public static readonly DependencyProperty ImageNameProperty = DependencyProperty.Register("ImageName",
            typeof(string), typeof(CustomPictureBox), new PropertyMetadata(string.Empty, (d, e) => ((CustomPictureBox)d).LoadImage()));

        public string ImageName
        {
            get { return (string)GetValue(ImageNameProperty); }
            set { SetValue(ImageNameProperty, value); }
        }

        private void LoadImage()
        {
            string name = ImageName ?? string.Empty;
            string path = Path.IsPathRooted(name) ? name : Path.Combine(RegistryManager.Instance.ClientInstallDir, "Assets", name + ".png");
            Source = File.Exists(path) ? new BitmapImage(new Uri(path)) : null;
        }
    }
}
