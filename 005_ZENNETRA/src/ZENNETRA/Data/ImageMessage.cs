/*
 * Pairs a message with a status image. Only Image raises PropertyChanged, so a later change to
 * Message is not pushed to bound views.
 */
using System.ComponentModel;

namespace ZENNETRA.Data
{
    public class ImageMessage : INotifyPropertyChanged
    {
        public string Message { get; set; }
        private StatusImages image { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public StatusImages Image
        {
            get { return image; }
            set
            {
                image = value;
                OnPropertyChanged("Image");
            }
        }
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// A separate enum from FileInfoResult.StatusImages despite sharing names, so moving a
        /// value between them needs a cast.
        /// </summary>
        public enum StatusImages
        {
            notset,
            check,
            close,
            busy
        }
    }

}
