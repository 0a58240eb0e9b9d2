/*
 * Builds and shows a modal message dialog. Each Show overload fills a CustomMessageBoxDialog with
 * caption, text and, optionally, an image read from an embedded PNG resource. GetDialogResult then
 * sizes the form, hides and places the buttons for the chosen Buttons value, shows the dialog
 * modally and disposes it. SetFormProperties must run before the buttons are placed, because their
 * positions are measured from the panel width it sets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Image = System.Drawing.Image;

namespace ObvaRo.TormeRio.CustomMessageBox
{
    public static class CustomMessageBox
    {
        #region Show

        /// <summary>
        /// Settings for dialog's caption and text.
        /// </summary>
        public static DialogResult Show(string text, string title, Buttons buttons)
        {
            var cmb = new CustomMessageBoxDialog
            {
                Text = title,
                labelText = {Text = text}
            };

            return GetDialogResult(cmb, buttons);
        }

        /// <summary>
        /// Settings for dialog's caption, text, buttons and an icon.
        /// </summary>
        public static DialogResult Show(string text, string title, Buttons buttons, Icon icon)
        {
            // GetIcon returns null when no matching resource exists and throws for an oversized
            // image, so this overload can fail before any dialog is created; a null image is
            // assigned as is.
            Image smallIcon = GetIcon(icon);

            var cmb = new CustomMessageBoxDialog
            {
                Text = title,
                labelText = {Text = text},
                icon = {Image = smallIcon}
            };

            return GetDialogResult(cmb, buttons);
        }

        #endregion

        #region Display Buttons

        /// <summary>
        /// Sets the UI of the buttons.
        /// </summary>
        private static DialogResult GetDialogResult(CustomMessageBoxDialog cmb, Buttons buttons)
        {
            SetFormProperties(cmb);
            #region Buttons

            // Every button is assumed to be as wide as btnOK, and a 15-pixel gap is added. If
            // btnOK is 75 wide, the step is 90: on a 300-wide panel the rightmost button starts at
            // 210 and the next one at 120.
            int buttonSpace = cmb.btnOK.Width + 15;
            // All buttons keep the vertical position set in the designer; only X is recomputed.
            int buttonTop = cmb.btnOK.Location.Y;

            // For different number of buttons
            switch (buttons)
            {
                case (Buttons.OK):
                    cmb.btnNo.Visible = false;
                    cmb.btnYes.Visible = false;
                    cmb.btnCancel.Visible = false;
                    cmb.btnOK.Location = new Point(cmb.panel.Width - buttonSpace, buttonTop);
                    break;

                case (Buttons.OKCancel):
                    cmb.btnNo.Visible = false;
                    cmb.btnYes.Visible = false;
                    cmb.btnCancel.Location = new Point(cmb.panel.Width - buttonSpace, buttonTop);
                    cmb.btnOK.Location = new Point(cmb.btnCancel.Location.X - buttonSpace, buttonTop);
                    break;

                case (Buttons.YesNo):
                    cmb.btnOK.Visible = false;
                    cmb.btnCancel.Visible = false;
                    cmb.btnNo.Location = new Point(cmb.panel.Width - buttonSpace, buttonTop);
                    cmb.btnYes.Location = new Point(cmb.btnNo.Location.X - buttonSpace, buttonTop);
                    break;

                case (Buttons.YesNoCancel):
                    cmb.btnOK.Visible = false;
                    // Three buttons stay visible here, placed from right to left as Cancel, No,
                    // Yes.
                    cmb.btnCancel.Location = new Point(cmb.panel.Width - buttonSpace, buttonTop);
                    cmb.btnNo.Location = new Point(cmb.btnCancel.Location.X - buttonSpace, buttonTop);
                    cmb.btnYes.Location = new Point(cmb.btnNo.Location.X - buttonSpace, buttonTop);
                    break;
            }

            #endregion
            // Blocks until the user closes the dialog.
            DialogResult result = cmb.ShowDialog();

            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here,
            // after its result has been read.
            cmb.Dispose();
            return result;
        }

        #endregion

        #region Form Properties

        /// <summary>
        /// Set's the form's properties.
        /// </summary>
        private static void SetFormProperties(CustomMessageBoxDialog cmb)
        {
            // Label's width
            int width = 2*(cmb.labelText.Location.X + cmb.labelText.Width/2);
            // The width doubles the X of the label's centre, which mirrors the label's left margin
            // on its right. A label at X=20 that is 200 wide gives 240, which is raised to 300.
            if (width < 300)
            {
                width = 300; // minimum width
            }
            // Label's height
            int height = 2*(cmb.labelText.Location.Y + cmb.labelText.Height/2);
            // Total height
            int totalHeight = height + cmb.panel.Height;

            // The height likewise mirrors the label's top margin below it. A label at Y=15 that is
            // 30 high gives 60, and the panel sits directly under that area.
            cmb.ClientSize = new Size(width, totalHeight);
            cmb.panel.Location = new Point(0, height);
            // Stretching the panel to the full client width makes the button positions computed
            // from panel.Width line up with the right edge.
            cmb.panel.Width = cmb.ClientSize.Width;
        }

        #endregion

        #region Getting an image

        /// <summary>
        /// Get the appropiate image which is to displayed
        /// </summary>
        public static Image GetIcon(Icon icon)
        {
            Image image = null;
            // The resource name uses the lowercased enum name, so Icon.Warning looks for
            // "ObvaRo.TormeRio.Icons.warning.png".
            string resourceName = string.Format("ObvaRo.TormeRio.Icons.{0}.png", icon.ToString().ToLower());
            // Returns null when the assembly has no resource with this name; GetIcon then returns
            // null.
            System.IO.Stream s = typeof(CustomMessageBox).Assembly.GetManifestResourceStream(resourceName);

            if (s != null)
            {
                image = Image.FromStream(s);
            }

            if (image == null)
            {
                return null;
            }
            // Image sizes cannot be negative, so in practice only images larger than 32 pixels are
            // rejected.
            if (image.Height < 0 || image.Height > 32)
            {
                throw new Exception("Invalid image height. Valid height ranges from 0 to 32.");
            }
            if (image.Width < 0 || image.Width > 32)
            {
                throw new Exception("Invalid image width. Valid width ranges from 0 to 32.");
            }
            return image;
        }

        #endregion

        #region Nested type: Buttons

        /// <summary>
        /// A value outside these four members matches no case, and the designer's button layout is
        /// kept.
        /// </summary>
        public enum Buttons
        {
            OK,
            OKCancel,
            YesNo,
            YesNoCancel
        }

        #endregion

        #region Nested type: Icon

        /// <summary>
        /// Member names, lowercased, become the names of the embedded resource files.
        /// </summary>
        public enum Icon
        {
            Error,
            Information,
            Question,
            Warning
        }

        #endregion
    }
}
