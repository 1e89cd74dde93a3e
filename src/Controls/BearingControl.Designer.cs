using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BralaNex.Controls;

partial class BearingControl
{
    private IContainer? components = null;

    internal RadioButton radioButtonN;
    internal RadioButton radioButtonNE;
    internal RadioButton radioButtonE;
    internal RadioButton radioButtonSE;
    internal RadioButton radioButtonS;
    internal RadioButton radioButtonSW;
    internal RadioButton radioButtonW;
    internal RadioButton radioButtonNW;
    internal PictureBox pictureBoxArrow;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        radioButtonN = new RadioButton();
        radioButtonNE = new RadioButton();
        radioButtonE = new RadioButton();
        radioButtonSE = new RadioButton();
        radioButtonS = new RadioButton();
        radioButtonSW = new RadioButton();
        radioButtonW = new RadioButton();
        radioButtonNW = new RadioButton();
        pictureBoxArrow = new PictureBox();
        ((ISupportInitialize)pictureBoxArrow).BeginInit();
        SuspendLayout();

        radioButtonN.AutoSize = true;
        radioButtonN.Location = new Point(68, 3);
        radioButtonN.Name = "radioButtonN";
        radioButtonN.Size = new Size(14, 13);
        radioButtonN.TabIndex = 0;

        radioButtonNE.AutoSize = true;
        radioButtonNE.Location = new Point(118, 23);
        radioButtonNE.Name = "radioButtonNE";
        radioButtonNE.Size = new Size(14, 13);
        radioButtonNE.TabIndex = 1;

        radioButtonE.AutoSize = true;
        radioButtonE.Location = new Point(133, 68);
        radioButtonE.Name = "radioButtonE";
        radioButtonE.Size = new Size(14, 13);
        radioButtonE.TabIndex = 2;

        radioButtonSE.AutoSize = true;
        radioButtonSE.Location = new Point(118, 113);
        radioButtonSE.Name = "radioButtonSE";
        radioButtonSE.Size = new Size(14, 13);
        radioButtonSE.TabIndex = 3;

        radioButtonS.AutoSize = true;
        radioButtonS.Location = new Point(68, 133);
        radioButtonS.Name = "radioButtonS";
        radioButtonS.Size = new Size(14, 13);
        radioButtonS.TabIndex = 4;

        radioButtonSW.AutoSize = true;
        radioButtonSW.Location = new Point(18, 113);
        radioButtonSW.Name = "radioButtonSW";
        radioButtonSW.Size = new Size(14, 13);
        radioButtonSW.TabIndex = 5;

        radioButtonW.AutoSize = true;
        radioButtonW.Location = new Point(3, 68);
        radioButtonW.Name = "radioButtonW";
        radioButtonW.Size = new Size(14, 13);
        radioButtonW.TabIndex = 6;

        radioButtonNW.AutoSize = true;
        radioButtonNW.Location = new Point(18, 23);
        radioButtonNW.Name = "radioButtonNW";
        radioButtonNW.Size = new Size(14, 13);
        radioButtonNW.TabIndex = 7;

        pictureBoxArrow.Location = new Point(40, 40);
        pictureBoxArrow.Name = "pictureBoxArrow";
        pictureBoxArrow.Size = new Size(70, 70);
        pictureBoxArrow.SizeMode = PictureBoxSizeMode.Zoom;
        pictureBoxArrow.TabIndex = 8;
        pictureBoxArrow.TabStop = false;

        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(pictureBoxArrow);
        Controls.Add(radioButtonNW);
        Controls.Add(radioButtonW);
        Controls.Add(radioButtonSW);
        Controls.Add(radioButtonS);
        Controls.Add(radioButtonSE);
        Controls.Add(radioButtonE);
        Controls.Add(radioButtonNE);
        Controls.Add(radioButtonN);
        Name = "BearingControl";
        Size = new Size(150, 150);
        ((ISupportInitialize)pictureBoxArrow).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
