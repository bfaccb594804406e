/*
 * What MainPage's XAML would make: a panorama of three items (now playing, the request queue, chat),
 * the chat text box and the thank-you button, with their events joined to the page's handlers.
 */
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace DALTATO.Phone
{
    public partial class MainPage
    {
        internal Panorama MainPanorama;
        internal TextBox txtChatMessage;
        internal Button btnThankyou;

        private void InitializeComponent()
        {
            MainPanorama = new Panorama();
            MainPanorama.Items.Add(new PanoramaItem());
            MainPanorama.Items.Add(new PanoramaItem());
            MainPanorama.Items.Add(new PanoramaItem());
            MainPanorama.SelectionChanged += Panorama_SelectionChanged;

            txtChatMessage = new TextBox();

            btnThankyou = new Button();
            btnThankyou.Click += btnThankyou_Click;
        }
    }
}
