/*
 * Holds the collage's photo list, the selected photo and the zoom level, and raises
 * PropertyChanged for PhotoList, ZoomLevel and IsPhotoSelected. It persists the collage in
 * isolated storage: each PhotoViewModel is XML-serialized to its own file, and the settings record
 * the count, each index's file name and a saved flag. Loading reads the files back in index order
 * and deletes each one after use. MakeBoardRender draws every ComicImage on the board into a
 * bitmap PICTURE_SCALE times the board's maximum size, stores it as App.LastBoardRender, and
 * stamps a watermark in trial mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Windows.Resources;
using CollageMaker.Elements;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CleverSoftware.Framework.Services;
using License = CleverSoftware.Framework.Services.License;
using FBSoft.Phone.Framework.ImgLib;


namespace CollageMaker.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Factor from board units to pixels in the final render.
        /// </summary>
        public const double PICTURE_SCALE = 3;
        private const string APP_SET_IS_SAVED = "has_save";
        private const string APP_SET_NUM_PICTURES = "num_pics";
        private const string APP_SET_PVM_PREFIX = "pic_";

        #region variables storing model state

        private ObservableCollection<PhotoViewModel> photoList;
        /// <summary>
        /// Public field that other code can read directly; Select and Unselect keep it in step with
        /// each photo's IsSelected.
        /// </summary>
        public PhotoViewModel selectedPhoto;
        private double zoomLevel;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<PhotoViewModel> PhotoList
        { 
            get
            {
                return photoList;
            }
            set
            {
                photoList = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("PhotoList"));
                }
            } 
        }
        #endregion
        #region ctor

        public MainViewModel()
        {
            photoList = new ObservableCollection<PhotoViewModel>();
            selectedPhoto = null;
            zoomLevel = 1;
        }
        #endregion

        #region load/save

        /// <summary>
        /// A trial license never reports a saved collage, even if the flag is set.
        /// </summary>
        public static bool IsSavedCollage()
        {
            if(License.LicenseInfo.IsTrial)
                return false;
            bool result;
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<bool>(APP_SET_IS_SAVED, out result))
                return result;
            return false;
        }
    
        public bool TryToDeserializeCollage(out string errInfo)
        {
            // The flag is cleared and saved first, so a load that fails partway is not attempted
            // again on the next check.
            IsolatedStorageSettings.ApplicationSettings[APP_SET_IS_SAVED] = false;
            IsolatedStorageSettings.ApplicationSettings.Save();
         
            int numPics;
            if (!IsolatedStorageSettings.ApplicationSettings.TryGetValue<int>(APP_SET_NUM_PICTURES, out numPics))
            {
                errInfo = "Unable to load number of pictures";
                return false;
            }
            // Returns on the first failure, leaving photos already read in photoList.
            for (int i = 0; i < numPics; ++i)
            {
                PhotoViewModel tempModel = null;
                string picLocation;
                if (!IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>(APP_SET_PVM_PREFIX + i, out picLocation))
                {
                    errInfo = "Error in reading one of the images";
                    return false;
                }

                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (file.FileExists(picLocation))
                    {
                        using (IsolatedStorageFileStream stream = file.OpenFile(picLocation, FileMode.Open))
                        {
                            XmlSerializer ser = new XmlSerializer(typeof(PhotoViewModel));
                            try
                            {
                                tempModel = ser.Deserialize(stream) as PhotoViewModel;
                                // Links the deserialized photo back to this model.
                                tempModel.parentModel = this;
                            }
                            catch (Exception e)
                            {
                                errInfo = "Error in reading image " + e.Message;
                                return false;
                            }
                        }
                        // A file is deleted only after its photo deserialized successfully.
                        file.DeleteFile(picLocation);
                    }
                    else
                    {
                        errInfo = "File not found";
                        return false;
                    }
                }
                // Photos are appended in saved index order, which keeps their stacking order.
                photoList.Add(tempModel);
            }
            errInfo = "OK";
            return true;
        }

        public bool SerializeCollage()
        {
            IsolatedStorageSettings.ApplicationSettings[APP_SET_NUM_PICTURES] = photoList.Count;
            for (int i = 0; i < photoList.Count; ++i)
            {
                PhotoViewModel tempModel = photoList[i];
                // The file name comes from the model's hash code plus ".cfg"; the index-keyed
                // setting records which file belongs to which position.
                string filePath = tempModel.GetHashCode().ToString() + ".cfg";
                IsolatedStorageSettings.ApplicationSettings[APP_SET_PVM_PREFIX + i] = filePath;
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream stream = file.CreateFile(filePath))
                    {
                        
                        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                        // An empty prefix and namespace pair keeps the default xsi and xsd
                        // declarations out of the XML.
                        ns.Add("","");
                        XmlSerializer ser = new XmlSerializer(typeof(PhotoViewModel));
                        ser.Serialize(stream, tempModel, ns);
                        stream.Flush();
                        stream.Close();
                    }
                }
            }
            // The saved flag is set only after every file has been written.
            IsolatedStorageSettings.ApplicationSettings[APP_SET_IS_SAVED] = true;
            IsolatedStorageSettings.ApplicationSettings.Save();
            return true;
        }

        #endregion

        #region manipulating with board
        public void AddPhoto(Stream photoData)
        {
            PhotoViewModel viewModel = new PhotoViewModel(photoData, this);
            // Scales the photo to 200 units wide on the board: an 800 px picture gets 0.25.
            float scale = 200f / viewModel.Picture.PixelWidth;
            CompositeTransform composite = viewModel.Transform;

            composite.ScaleX = scale;
            composite.ScaleY = scale;
            viewModel.Transform = composite;
            photoList.Add(viewModel);
        }

        public void RemovePhoto(PhotoViewModel model)
        {
            PhotoList.Remove(model);
        }

        #endregion
        #region board rendering
        public static void MakeBoardRender()
        {
            Board brd = (Application.Current as App).ImageBoard;
            // Render target of Board.MAX_WIDTH × 3 by Board.MAX_HEIGHT × 3 pixels.
            WriteableBitmap renderTarget = new WriteableBitmap((int)(Board.MAX_WIDTH * PICTURE_SCALE), (int)(Board.MAX_HEIGHT * PICTURE_SCALE));
            foreach (UIElement r in brd.Children)
            {

                // Children that are not ComicImage are skipped.
                ComicImage img = r as ComicImage;
                if (img == null)
                    continue;

                PhotoViewModel m = img.DataContext as PhotoViewModel;
                CompositeTransform transform = m.Transform;
                var renderTransform = new CompositeTransform();
               // Centering on the bitmap's middle makes rotation and scaling happen around the
               // photo's centre, as on the board.
               renderTransform.CenterX = m.picSource.PixelWidth / 2;
                renderTransform.CenterY = m.picSource.PixelHeight / 2;
                //promote offset
                renderTransform.TranslateX = 0-m.picSource.PixelWidth / 2 + (transform.TranslateX + m.picSource.PixelWidth / 2) * PICTURE_SCALE;
                renderTransform.TranslateY =  0-m.picSource.PixelHeight / 2 + (transform.TranslateY + m.picSource.PixelHeight / 2) * PICTURE_SCALE;
                renderTransform.Rotation = transform.Rotation;
                renderTransform.ScaleX = transform.ScaleX * PICTURE_SCALE;
                renderTransform.ScaleY = transform.ScaleY * PICTURE_SCALE;
                renderTarget.Render(img, renderTransform);

            }
            // Invalidate after all Render calls makes the drawn content appear in the bitmap.
            renderTarget.Invalidate();

            (Application.Current as App).LastBoardRender = renderTarget;

            // The watermark is applied to the same bitmap object already stored, so
            // LastBoardRender is watermarked too.
            if (License.LicenseInfo.IsTrial)
            {
                ApplyWatermark(renderTarget);
            }
        }

        public static void ApplyWatermark(WriteableBitmap target)
        {
          
            StreamResourceInfo objStreamInfo = null;
            Uri objUri = new Uri("/CollageMaker;component/Resources/Images/watermark.png", UriKind.RelativeOrAbsolute);
            objStreamInfo = Application.GetResourceStream(objUri);
            // The resource is decoded into an 800 by 120 bitmap.
            WriteableBitmap watermark = new WriteableBitmap(800, 120);
            watermark.LoadJpeg(objStreamInfo.Stream);
            
            // Only the target's top-left region, the size of the watermark, is touched, addressed
            // with row i and column j in each buffer's own stride. The target must be at least
            // that wide and tall.
            for(int i=0;i<watermark.PixelHeight;++i)
                for (int j = 0; j < watermark.PixelWidth; ++j)
                {
                    // Each target pixel is combined with the matching watermark pixel through
                    // AddIfAlpha and written back.
                    RGB resultPixel = RGB.FromInt(target.Pixels[i * target.PixelWidth + j]);
                    RGB watermarkPixel = RGB.FromInt(watermark.Pixels[i * watermark.PixelWidth + j]);
                    target.Pixels[i * target.PixelWidth + j] = RGB.ToInt(resultPixel.AddIfAlpha(watermarkPixel));
                }

        }
        #endregion
       
        #region selecting/unselecting
        public bool IsPhotoSelected
        {
            get
            {
                return selectedPhoto != null;
            }
        }

        public double ZoomLevel
        {
            get
            {
               return zoomLevel;
            }
            set
            {
                zoomLevel = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ZoomLevel"));

                }
            }
        }
        /// <summary>
        /// Unselect runs first, so at most one photo has IsSelected set. Switching between photos
        /// raises IsPhotoSelected twice.
        /// </summary>
        internal void Select(PhotoViewModel photoViewModel)
        {
            Unselect();
            selectedPhoto = photoViewModel;
            selectedPhoto.IsSelected = true;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("IsPhotoSelected"));              
            }
        }

        /// <summary>
        /// Does nothing and raises no event when no photo is selected.
        /// </summary>
        internal void Unselect()
        {
            if (selectedPhoto != null)
            {
                selectedPhoto.IsSelected = false;
                selectedPhoto = null;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsPhotoSelected"));
                }
            }
        }
        #endregion
    }


 
}
