/*
 * Lets the user pick one of eight compass directions with radio buttons, and shows a supplied
 * arrow image turned to the chosen bearing. Clicks, sets of Bearing and the first Load all go
 * through SetBearingDirection. It checks the nearest button and swaps in a freshly rotated arrow,
 * and a negative bearing clears both. Bearing changes raise PropertyChanged for bindings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BralaNex.Controls;

public partial class BearingControl : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Makes the first Load apply any bearing that was set before the control loaded; later Loads
    /// skip that step.
    /// </summary>
    private bool isFirstLoad = true;

    private int bearing = -1;
    private Image? pictureBoxArrowDirectionImage;

    private bool isEnabled = true;
    
    public event PropertyChangedEventHandler? PropertyChanged;

    public BearingControl()
    {
        InitializeComponent();
        base.Load += BearingControl_Load;
        // A click on a direction sets its bearing, clockwise from N in steps of 45 degrees.
        RadioButton[] buttons = GetDirectionButtons();
        for (int i = 0; i < buttons.Length; i++)
        {
            // A for loop variable is shared across iterations, so each handler needs its own copy;
            // without it every button would set 8 * 45 = 360.
            int index = i;
            buttons[i].Click += (s, e) => Bearing = index * 45;
        }
    }


    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public int Bearing
    {
        get => bearing;
        set
        {
            // Only a real change redraws and notifies, so setting the same value again raises no
            // event.
            if (bearing != value)
            {
                bearing = value;
                SetBearingDirection();
                OnPropertyChanged("Bearing");
            }
        }
    }

    public Image? PictureBoxArrowDirectionImage
    {
        get => pictureBoxArrowDirectionImage;
        // Setting the source image does not redraw; it takes effect at the next
        // SetBearingDirection.
        set => pictureBoxArrowDirectionImage = value;
    }

    public bool IsEnabled
    {
        get => isEnabled;
        set
        {
            isEnabled = value;
            foreach (RadioButton button in GetDirectionButtons())
            {
                button.Enabled = value;
            }
        }
    }

    public void SetBearingDirection()
    {
        RadioButton[] buttons = GetDirectionButtons();
        if (bearing < 0)
        {
            foreach (RadioButton button in buttons)
            {
                button.Checked = false;
            }
            pictureBoxArrow.Image?.Dispose();
            pictureBoxArrow.Image = null;
            return;
        }

        // Bearing is non-negative here. It wraps to 0-359 and rounds to the nearest of the eight
        // directions: 100 gives 2.22, index 2 (E), and 350 gives 7.78, rounded to 8 and wrapped by
        // % 8 to 0 (N).
        int index = (int)Math.Round(bearing % 360 / 45.0) % 8;
        buttons[index].Checked = true;

        if (pictureBoxArrowDirectionImage != null)
        {
            Image? shownArrow = pictureBoxArrow.Image;
            pictureBoxArrow.Image = RotateImage(pictureBoxArrowDirectionImage, bearing);
            // The arrow shown before is a rotated copy made here, so it is released.
            shownArrow?.Dispose();
        }
    }

    public Image RotateImage(Image img, float angle)
    {
        // The copy keeps the source size, so it turns about the centre and clips corners that pass
        // the edges; the caller owns the returned bitmap.
        Bitmap rotated = new Bitmap(img.Width, img.Height);
        rotated.SetResolution(img.HorizontalResolution, img.VerticalResolution);
        using (Graphics graphics = Graphics.FromImage(rotated))
        {
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.TranslateTransform(img.Width / 2f, img.Height / 2f);
            graphics.RotateTransform(angle);
            graphics.TranslateTransform(-img.Width / 2f, -img.Height / 2f);
            graphics.DrawImage(img, new Point(0, 0));
        }
        return rotated;
    }

    private void BearingControl_Load(object sender, EventArgs e)
    {
        if (isFirstLoad)
        {
            isFirstLoad = false;
            SetBearingDirection();
        }
        // Raised on every Load, not only the first, so bindings pick up the current bearing.
        OnPropertyChanged("Bearing");
    }

    private RadioButton[] GetDirectionButtons()
    {
        return new[]
        {
            radioButtonN, radioButtonNE, radioButtonE, radioButtonSE,
            radioButtonS, radioButtonSW, radioButtonW, radioButtonNW
        };
    }
}
