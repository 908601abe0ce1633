/*
 * An Image subclass that replaces the measured size with one scaled to the given constraints while
 * keeping the image's natural width-to-height ratio. It measures the natural size first, then
 * picks a case by which constraints are infinite.
 */
using System;
using Xamarin.Forms;
namespace VelvaTra
{
    /// <summary>
    ///  Image sizing: computes the required size fit While Preserving Aspect Ratio
    /// </summary>
    public class ImageFit : Image
    {
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Measuring with infinite constraints gives the natural size that all scaling below
            // starts from.
            SizeRequest result = base.OnMeasure(Double.PositiveInfinity, Double.PositiveInfinity);
            try
            {
                double ratio = result.Request.Width / result.Request.Height;
                // NaN comes from a zero-by-zero natural size (0/0), so that measurement is
                // returned unchanged.
                if (Double.IsNaN(ratio))
                {
                    return result;
                }
                else if (Double.IsInfinity(heightConstraint))
                {
                    if (Double.IsInfinity(widthConstraint))
                    {
                        widthConstraint = result.Request.Width;
                        heightConstraint = result.Request.Height;
                    }
                    else
                    {
                        heightConstraint = widthConstraint * result.Request.Height / result.Request.Width;
                    }
                }
                else if (Double.IsInfinity(widthConstraint))
                {
                    widthConstraint = heightConstraint * result.Request.Width / result.Request.Height;
                }
                else
                {
                    double constraintRatio = widthConstraint / heightConstraint;
                    // Example: a 200x100 image (ratio 2) in 300x300 (ratio 1) is width-bound,
                    // scale 1.5, giving 300x150.
                    double scale = (ratio >= constraintRatio) ? (widthConstraint / result.Request.Width) : (heightConstraint / result.Request.Height);
                    widthConstraint = result.Request.Width * scale;
                    heightConstraint = result.Request.Height * scale;
                }
                result = new SizeRequest(new Size(widthConstraint, heightConstraint));
            }
            catch (Exception e) { }
            // If any step above throws, the natural measurement from the base call is returned.
            return result;
        }

    }
}
