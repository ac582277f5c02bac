using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Processes.Gap;

namespace DRAVEVIO.Robotics.Processes.Gap
{
  /// <summary>
  /// Class used to prompt the user for input 
  /// </summary>
  public abstract class PromptControl : TpsControl
  {
      /// <summary>
      /// Derived panels add their own controls below the header icon and prompt text.
      /// </summary>
      private System.Windows.Forms.PictureBox _headerPictureBox;
      private System.Windows.Forms.Label _headerLabel;

      #region Events

      /// <summary>
      /// Event which is rose whenever the user has entered some input
      /// </summary>
      public event ResultReturnedHandler ResultReturned;

      #endregion // End Events
      /// <summary>
      /// Gets or sets the text of the prompt
      /// </summary>
      public String PromptText
      {
          get { return _headerLabel.Text; }
          set { _headerLabel.Text = value; }
      }
      /// <summary>
      /// Gets or sets the headericon of the prompt
      /// </summary>
      public Image HeaderIcon
      {
          get { return _headerPictureBox.Image; }
          set 
          {
              _headerPictureBox.Image = value;
              // The icon box is hidden when no image is set, so an empty box is never shown.
              _headerPictureBox.Visible = !(value == null);
          }
      }

      /// <summary>
      /// Class constructor
      /// </summary>
      public PromptControl()
          : base()
      {
          InitializeComponent();
         _headerLabel.Text = "";
         _headerPictureBox.Image = null;
      }
      /// <summary>
      /// Method used to initialize the controls
      /// </summary>
      private void InitializeComponent()
      {
         this._headerPictureBox = new System.Windows.Forms.PictureBox();
         this._headerLabel = new System.Windows.Forms.Label();
         this._headerLabel.Font = TpsFont.Font14b;

         //_headerPictureBox
         this._headerPictureBox.Location = new System.Drawing.Point(5, 20);
         this._headerPictureBox.Size = new System.Drawing.Size(32, 32);
         this._headerPictureBox.SizeMode = PictureBoxSizeMode.Normal;

         this.Controls.Add(this._headerPictureBox);
         this.Controls.Add(this._headerLabel);
      }
      /// <summary>
      /// Method rose whenever the size of the class has changed
      /// </summary>
      /// <param name="e"></param>
      override protected void OnResize(System.EventArgs e)
      {
         base.OnResize(e);
         // The label starts 50 pixels in to clear the 32 pixel icon at x = 5 (ending at 37). With
         // a width of 640 the label is 590 wide.
         int iCoverWidth = 50;
         _headerLabel.Size = new System.Drawing.Size(Width - iCoverWidth, 30);
         _headerLabel.Location = new System.Drawing.Point(iCoverWidth, 25);
      }
      /// <summary>
      /// Disposing of resources
      /// </summary>
      /// <param name="disposing"></param>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if (_headerPictureBox != null)
            {
               _headerPictureBox.Dispose();
               // Fields are nulled so a second Dispose call skips them.
               _headerPictureBox = null;
            }
            if (_headerLabel != null)
            {
               _headerLabel.Dispose();
               _headerLabel = null;
            }

         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Derived prompts call this to report the operator's input to subscribers of ResultReturned.
      /// </summary>
      protected void OnResultReturned(MenuData menuData)
      {
          if (ResultReturned != null)
          {
              ResultReturned(menuData);
          }
      }
  }
}
