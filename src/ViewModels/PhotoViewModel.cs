/*
 * Holds one collage photo: a BitmapImage bound to the view, a WriteableBitmap copy of the decoded
 * pixels (picSource), a placement transform with a derived border transform, a selection flag and
 * a color mode. Color modes are made by filtering picSource and re-encoding the result into the
 * existing Picture. Assigning Transform recomputes the border scale and notifies both bindings.
 * WriteXml stores the transform, origin and mode as attributes and picSource as a JPEG in isolated
 * storage. ReadXml loads and deletes that file, restores the rest and re-applies the mode.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Xml.Serialization;
using System.Xml;
using System.IO.IsolatedStorage;
using FBSoft.Phone.Framework.ImgLib;
using FBSoft.Phone.Framework.ImgLib.Filters;

namespace CollageMaker.ViewModels
{
    public class PhotoViewModel : INotifyPropertyChanged, IXmlSerializable
    {
        #region Properties

        /// <summary>
        /// Pixels as decoded by SetPictureFromStream. Color filters and WriteXml read from it, and
        /// returning to NORMAL re-encodes it.
        /// </summary>
        public WriteableBitmap picSource;

        public enum ColorMode
        {
            SEPIA,
            GRAYSCALE,
            NORMAL
        };

        private BitmapImage picture;
        public bool isSelected;
        public CompositeTransform transform;
        public CompositeTransform borderTransform;
        public Point origin;
        /// <summary>
        /// Only the stream constructor in this class sets it; DoSelect needs it.
        /// </summary>
        public MainViewModel parentModel;

        // MEMBERS
        public ColorMode currentColorMode;

        // constructors
        public PhotoViewModel() { }
        /// <summary>
        /// Builds a photo from an image stream with identity transforms, NORMAL mode, no selection,
        /// and origin (0.5, 0.5).
        /// </summary>
        public PhotoViewModel(Stream picture, MainViewModel mvm)
        {
            SetPictureFromStream(picture);

            parentModel = mvm;
            currentColorMode = ColorMode.NORMAL;
            IsSelected = false;
            transform = new CompositeTransform();
            borderTransform = new CompositeTransform();
            origin = new Point(0.5, 0.5);
        }

        // pumps the pirture image into this image source
        public void SetPictureFromStream(Stream picture)
        {
            this.picture = new BitmapImage();
            this.picture.SetSource(picture);
            Picture = this.picture;

            picSource = new WriteableBitmap(this.picture);
        }

        /////////////////////////////////////
        // Public properties 
        public CompositeTransform Transform
        {
            get
            {
                return this.transform;
            }

            set
            {
                // Each border scale makes the frame 15 units larger than the scaled picture. A
                // 200-pixel-wide picture gives 215 / 200 = 1.075 at ScaleX 1 and 415 / 400 =
                // 1.0375 at ScaleX 2.
                this.transform = value;
                // update boarder comp.
                borderTransform.ScaleX = ((transform.ScaleX * picture.PixelWidth + 15) / (transform.ScaleX * picture.PixelWidth));
                borderTransform.ScaleY = (transform.ScaleY * picture.PixelHeight + 15) / (transform.ScaleY * picture.PixelHeight);


                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Transform"));
                    // RecTransform is derived from Transform, so both names are raised.
                    PropertyChanged(this, new PropertyChangedEventArgs("RecTransform"));
                }
            }
        }

        public CompositeTransform RecTransform
        {
            get
            {
                return borderTransform;
            }
        }

        public BitmapImage Picture
        {
            get
            {
                return this.picture;
            }

            set
            {
                this.picture = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Picture"));
                }
            }
        }
        
        public Point Origin
        {
            get 
            {
                return this.origin;
            }

            set
            {
                this.origin = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Origin"));   
                }
            }
        }

        // Selection
        public bool IsSelected
        {
            get 
            {
                return this.isSelected;
            }

            set
            {
                this.isSelected = value;
                
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        // settings for nanipulation
        public double _startRot = 0;
        public double _startScale = 1;
        
        public void StartManipulation()
        {
            // ApplyManipulation writes one value to both scales, so ScaleX stands for both here.
            _startRot = transform.Rotation;
            _startScale = transform.ScaleX;
        }

        public void ApplyManipulation(double angle, double scale)
        {
            // Angle and scale are relative to the values captured by StartManipulation. Example:
            // start scale 2 with factor 1.5 gives 3, while start 4 with factor 3 gives 12, capped
            // at 10. Only this upper cap applies.
            transform.Rotation = _startRot + angle;

            transform.ScaleX = _startScale * scale;
            transform.ScaleY = _startScale * scale;

            transform.ScaleX = Math.Min(10, transform.ScaleX );
            transform.ScaleY = Math.Min(10, transform.ScaleY );
            
            // Reassigning the same object runs the setter, which recomputes the border scale and
            // notifies bindings.
            Transform = transform;
        }

        // Selection
        public void DoSelect()
        {

            // Clears the previous selection through the parent before selecting this photo;
            // parentModel must be set.
            parentModel.Unselect();
            parentModel.Select(this);

        }

        // Change color Mode
        public void ToggleColorMode(ColorMode mode)
        {
            // Passing the current mode switches back to NORMAL, and any other mode switches to
            // that mode. Example: in SEPIA, SEPIA gives NORMAL and GRAYSCALE gives GRAYSCALE;
            // passing NORMAL always gives NORMAL.
            ColorMode targetMode = ColorMode.NORMAL;

            if (mode != currentColorMode)
            {
                targetMode = mode;
            }

            currentColorMode = targetMode;

            if (targetMode != ColorMode.NORMAL)
            {
                // The filter input is picSource, not the displayed Picture.
                var processImg = picSource;

                // apply color mode

                var img = new ConvertLib(processImg);

                switch (targetMode)
                {

                    case ColorMode.GRAYSCALE:
                        processImg = img.ApplySingleFilter(new BlackAndWhite());
                        break;

                    case ColorMode.SEPIA:
                        processImg = img.ApplySingleFilter(new Sepia());
                        break;
                }
                // The result is encoded as JPEG at quality 100, rewound, then decoded into the
                // existing BitmapImage. Anything bound to Picture sees the change without getting
                // a new instance.
                MemoryStream ms = new MemoryStream();
                processImg.SaveJpeg(ms, processImg.PixelWidth, processImg.PixelHeight, 0, 100);
                ms.Seek(0, SeekOrigin.Begin);
                this.Picture.SetSource(ms);

            }
            else
            {
                MemoryStream ms = new MemoryStream();
                this.picSource.SaveJpeg(ms, this.picSource.PixelWidth, this.picSource.PixelHeight, 0, 100);
                ms.Seek(0, SeekOrigin.Begin);
                this.Picture.SetSource(ms);
            }
        }

        public void ReapplyColorMode()
        {
            if (currentColorMode == ColorMode.NORMAL) return;

            ColorMode targetMode = currentColorMode;
            // Setting NORMAL first makes ToggleColorMode treat the stored mode as a change and
            // apply it again, instead of switching it off.
            currentColorMode = ColorMode.NORMAL;

            ToggleColorMode(targetMode);

        }
        #endregion

        #region Serialization

        public event PropertyChangedEventHandler PropertyChanged;

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The picture file named here is read and then deleted, so a given XML can be read
            // back only once; a missing file throws.
            String picFile = reader.GetAttribute("picfile");

            // get picture first

            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoStore.FileExists(picFile))
                {
                    using (IsolatedStorageFileStream st = isoStore.OpenFile(picFile, FileMode.Open))
                    {
                        this.SetPictureFromStream(st);
                    }
                    isoStore.DeleteFile(picFile);
                }
                else
                {
                    throw ( new Exception("no picture found"));
                }
            }
            // A fresh border transform must exist before Transform is assigned, because the setter
            // writes into it.
            this.borderTransform = new CompositeTransform();

            CompositeTransform xform = new CompositeTransform();
            // Double.Parse uses the current culture, as do the ToString calls in WriteXml; a
            // missing attribute makes it throw.
            xform.CenterX = Double.Parse(reader.GetAttribute("tCentX"));
            xform.CenterY = Double.Parse(reader.GetAttribute("tCentY"));
            xform.Rotation = Double.Parse(reader.GetAttribute("tRot"));
            xform.ScaleX = Double.Parse(reader.GetAttribute("tScaleX"));
            xform.ScaleY = Double.Parse(reader.GetAttribute("tScaleY"));
            xform.TranslateX = Double.Parse(reader.GetAttribute("tTranX"));
            xform.TranslateY = Double.Parse(reader.GetAttribute("tTranY"));
            this.Transform = xform;

            this.isSelected = false;

            this.Origin = new Point(Double.Parse(reader.GetAttribute("oX")), Double.Parse(reader.GetAttribute("oY")));

            // two modes
            this.currentColorMode = ColorMode.NORMAL;
            var mode = reader.GetAttribute("mode");

            // With the mode reset to NORMAL above, "g" or "s" applies that filter; "n" or any
            // other value leaves the photo as loaded.
            if (mode == "g")
            {
                this.ToggleColorMode(ColorMode.GRAYSCALE);

            }
            else if (mode == "s")
            {
                this.ToggleColorMode(ColorMode.SEPIA);
            }

            
            // Reads past this element, so whatever follows it is read next.
            reader.Skip();

        }
        public void WriteXml(XmlWriter writer)
        {
            // write transform & co
            writer.WriteAttributeString("tCentX", this.transform.CenterX.ToString());
            writer.WriteAttributeString("tCentY", this.transform.CenterY.ToString());
            writer.WriteAttributeString("tRot", this.transform.Rotation.ToString());
            writer.WriteAttributeString("tScaleX", this.transform.ScaleX.ToString());
            writer.WriteAttributeString("tScaleY", this.transform.ScaleY.ToString());
            writer.WriteAttributeString("tTranX", this.transform.TranslateX.ToString());
            writer.WriteAttributeString("tTranY", this.transform.TranslateY.ToString());

            // write origin
            writer.WriteAttributeString("oX", this.origin.X.ToString());
            writer.WriteAttributeString("oY", this.origin.Y.ToString());
            
            // write mode
            String m = "n";
            switch (this.currentColorMode)
            {
                case ColorMode.GRAYSCALE:
                    m = "g";
                    break;
                case ColorMode.SEPIA:
                    m = "s";
                    break;
            }
            writer.WriteAttributeString("mode", m);

            // write image itself to iso
            String fn = this.GetHashCode().ToString() + ".jpg";

            // The file name comes from this object's hash code, and FileMode.Create overwrites any
            // file with that name. picSource is saved at JPEG quality 95, and ReadXml applies the
            // stored mode again after loading it.
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream st = isoStore.OpenFile(fn, FileMode.Create, FileAccess.ReadWrite))
                {
                    this.picSource.SaveJpeg(st, this.picSource.PixelWidth, this.picSource.PixelHeight, 0, 95);
                }

            }
            // write file name
            writer.WriteAttributeString("picfile", fn);
        }
        #endregion
    }
}
