using System;
using System.Drawing;
using Emgu.CV.Structure;

namespace Emgu.CV.Structure
{
    /// <summary>A colour in blue, green, red order (the channel order of a captured frame).</summary>
    public struct Bgr
    {
        public Bgr(double blue, double green, double red)
        {
            Blue = blue;
            Green = green;
            Red = red;
        }

        public double Blue { get; set; }
        public double Green { get; set; }
        public double Red { get; set; }
    }
}

namespace Emgu.CV
{
    /// <summary>An image of TColor pixels with TDepth channel values.</summary>
    public class Image<TColor, TDepth> : IDisposable where TColor : struct
    {
        public Image(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        /// <summary>The image as a GDI+ bitmap.</summary>
        public Bitmap Bitmap { get; private set; }

        public void Dispose()
        {
            Bitmap?.Dispose();
            Bitmap = null;
        }
    }

    /// <summary>
    /// Frames of a camera. OpenCV opens the camera in the constructor; when it cannot (here: always, no capture
    /// backend), the constructor throws NullReferenceException, as Emgu's does.
    /// </summary>
    public class Capture : IDisposable
    {
        public Capture(int camIndex)
        {
            throw new NullReferenceException("Unable to create capture from camera " + camIndex);
        }

        /// <summary>Starts grabbing frames.</summary>
        public void Start()
        {
        }

        /// <summary>Stops grabbing frames.</summary>
        public void Stop()
        {
        }

        /// <summary>The last frame grabbed, or null when there is none.</summary>
        public Image<Bgr, byte> RetrieveBgrFrame()
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}
