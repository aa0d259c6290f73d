/*
 * Shifts its content by a fraction of a unit so that the content's top-left corner in window
 * coordinates lands on a whole value, checking again after every layout pass. The shift is a
 * single TranslateTransform kept in _transform. Snap chooses rounding to the nearest whole value
 * (Closest), no shift (None), or, for any other value, truncation toward zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Garveno.ProductionClient
{
    public class Snapper : UserControl
    {
        #region members

        private static readonly Point _zero = new Point(0, 0);
        /// <summary>
        /// Created only when a nonzero offset is first needed, and reused after that.
        /// </summary>
        private TranslateTransform _transform = null;

        #endregion

        #region constructor

        /// <summary>
        /// construct the object
        /// </summary>
        public Snapper()
        {
            LayoutUpdated += new EventHandler(Snapper_LayoutUpdated);

            Snap = PixelSnapType.Closest;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the type of the pixel snap.
        /// </summary>
        /// <value>
        /// The type of the pixel snap.
        /// </value>
        public PixelSnapType Snap { get; set; }

        #endregion

        #region event handlers

        /// <summary>
        /// Handles the LayoutUpdated event of the Snapper control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Snapper_LayoutUpdated(object sender, EventArgs e)
        {
            if (Content is UIElement content)
            {
                if (Snap == PixelSnapType.None)
                {
                    content.RenderTransform = null;
                }
                else
                {
                    // The offset is zeroed before measuring because TransformToVisual includes the
                    // content's RenderTransform; measuring with the old shift still applied would
                    // snap an already shifted position.
                    if (_transform != null)
                    {
                        _transform.X = 0;
                        _transform.Y = 0;
                    }

                    Window window = Window.GetWindow(content);

                    if (window != null)
                    {
                        // find content position within the window
                        var transform = content.TransformToVisual(window) as MatrixTransform;
                        // Transforming the origin gives the content's top-left corner in window
                        // coordinates.
                        Point p = transform.Matrix.Transform(_zero);

                        // calculate deviation
                        double x = Snap == PixelSnapType.Closest ? Math.Round(p.X) - p.X : (int)p.X - p.X;
                        // For p.X = 10.6, Closest gives 11 - 10.6 = 0.4, while truncation gives 10
                        // - 10.6 = -0.6. Truncation goes toward zero, so -2.3 gives 0.3; the same
                        // applies to Y.
                        double y = Snap == PixelSnapType.Closest ? Math.Round(p.Y) - p.Y : (int)p.Y - p.Y;

                        if ((x != 0) || (y != 0))
                        {
                            // set translation X and/or Y
                            if (_transform == null)
                            {
                                _transform = new TranslateTransform();
                                content.RenderTransform = _transform;
                            }

                            // An axis with zero deviation is skipped, but it was already reset to
                            // zero above, so no old offset remains on it.
                            if (x != 0)
                            {
                                _transform.X = x;
                            }

                            if (y != 0)
                            {
                                _transform.Y = y;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
