/*
 * Builds a fixed-size modal dialog in code with a prompt, one text box and OK and Cancel buttons,
 * shows it and hands back what was typed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DotNetProcessing.Common
{
    public class InputBox
    {
        /// <summary>
        /// Shows a modal dialog with the prompt and a text box holding defaultText. Returns the
        /// text on OK and "" on Cancel.
        /// </summary>
        public static string ShowInputBox(string prompt, string title, string defaultText)
        {
            Form form = new Form();
            Label uiPromptLabel = new Label();
            TextBox uiInputText = new TextBox();
            Button uiOkButton = new Button();
            Button uiCancelButton = new Button();

            uiPromptLabel.Location = new Point(8, 8);
            uiPromptLabel.Size = new Size(272, 20);
            uiPromptLabel.Text = prompt;
            uiInputText.Location = new Point(8, 32);
            uiInputText.Size = new Size(272, 20);
            uiInputText.Text = defaultText;
            // Both buttons share one row below the text box, inside the 288 by 96 client area set
            // on the form.
            uiOkButton.Location = new Point(124, 64);
            uiOkButton.Text = "OK";
            // Giving each button a DialogResult makes a click close the modal form and become the
            // value ShowDialog returns.
            uiOkButton.DialogResult = DialogResult.OK;
            uiCancelButton.Location = new Point(205, 64);
            uiCancelButton.Text = "Cancel";
            uiCancelButton.DialogResult = DialogResult.Cancel;

            form.Text = title;
            form.ClientSize = new Size(288, 96);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterParent;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.Controls.AddRange(new Control[] { uiPromptLabel, uiInputText, uiOkButton, uiCancelButton });
            // Enter then acts as OK and Escape as Cancel.
            form.AcceptButton = uiOkButton;
            form.CancelButton = uiCancelButton;

            // Closing the window any other way also returns Cancel, so every outcome but OK yields
            // "", the same as OK on an empty box; the text is read before the form is disposed.
            string text = form.ShowDialog() == DialogResult.OK ? uiInputText.Text : "";
            form.Dispose();
            return text;
        }
    }
}
