using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Messages boxes manager.
/// </summary>
public static class GuiDialogBoxManager
{
    #region Data types
    
    /// <summary>
    /// A modal window registered with GuiWindowManager; it stays open until Close is called,
    /// usually by an auto-closing button.
    /// </summary>
    public class DialogBox
    {
        private Guid windowId;

        public string Caption
        {
            // The caption lives in the window manager, so it can only be read while the window
            // exists.
            get { return MonoBehaviourSingleton<GuiWindowManager>.I.GetWindowCaption(windowId); }
            set { MonoBehaviourSingleton<GuiWindowManager>.I.SetWindowCaption(windowId, value); }
        }

        public GUIStyle MsgTextStyle;
		public System.Action<Rect> AdditionalDrawingHandler;
        public List<DialogButton> Buttons = new List<DialogButton>();
		
        public string Message = string.Empty;

        private bool isOpened = true;

        public bool IsOpened { get { return isOpened; } }

        public DialogBox()
        {
            float windowWidthRelative = 0.8f;
            float windowHeightRelative = 0.1f;

            GuiWindowManager guiMan = MonoBehaviourSingleton<GuiWindowManager>.I;
            windowId = guiMan.CreateWindow(DrawDialog);

            float screenWidth = Screen.width;
            float screenHeight = Screen.height;

            // Margin on each side: 80% width leaves 10% of the screen on the left and right.
            float marginX = screenWidth * (1 - windowWidthRelative) / 2;
            float marginY = screenHeight * (1 - windowHeightRelative) / 2;
			// The bottom edge is fixed at 550 pixels regardless of screen height, so on short
			// screens the window can be thin or inverted.
			guiMan.SetWindowRect(windowId, new Rect { xMin = marginX, 
													  xMax = Screen.width - marginX, 
													  yMin = marginY, 
													  yMax = 550 } );
        }

		/// <summary>
		/// Show this dialog and makes it in front of others.
		/// </summary>
		public void Show()
		{
			MonoBehaviourSingleton<GuiWindowManager>.I.ShowWindow(windowId, true);
		}

        public void Close()
        {
            MonoBehaviourSingleton<GuiWindowManager>.I.DestroyWindow(windowId);
            // RunDialog polls this flag, so it must be cleared for the coroutine to finish.
            isOpened = false;
        }

        /// <summary>
        /// Called by the window manager on every IMGUI event while the window exists.
        /// </summary>
        private void DrawDialog(object param)
        {
            var wndRect = MonoBehaviourSingleton<GuiWindowManager>.I.GetWindowRect(windowId);

            const float buttonWidth = 80;   
            const float buttonHeight = 30;
            const int additionalDrawingSpace = 40;

            // The message fills the window except for the buttons, a 40 pixel margin, and a button
            // height more when the extra drawing row is present.
            var messageRect = new Rect(5, 20,
                wndRect.width - 10,
                wndRect.height - buttonHeight - (AdditionalDrawingHandler == null ? additionalDrawingSpace : additionalDrawingSpace + buttonHeight));

            // Draw message background.
            GUI.Box(messageRect, string.Empty);

            // Draw message.
            GUI.Box(messageRect, Message, MsgTextStyle);

            // Draw buttons.
            float buttonOffset = wndRect.width / (Buttons.Count + 1) - buttonWidth / 2;
            var btnPlacing = new Rect(buttonOffset, messageRect.yMax + 5, buttonWidth, buttonHeight);

            foreach (var button in Buttons)
            {
                // GUI.enabled is global IMGUI state, so it is restored to true after the loop to
                // avoid greying out later controls.
                GUI.enabled = button.Enabled;
                if (GUI.Button(btnPlacing, button.Text))
                {
                    if (button.Handler != null)
                    {
                        button.Handler(this);
                    }
                }
                btnPlacing.x += buttonOffset + btnPlacing.width/2;
            }
            GUI.enabled = true;

            if(AdditionalDrawingHandler != null){
                // Places the extra row just below the button row, inside the space reserved in
                // messageRect.
                var lastButtonPosition = btnPlacing.yMax + 2;
                AdditionalDrawingHandler(new Rect(5, lastButtonPosition,
                    wndRect.width - 10,
                    buttonHeight));
            }
        }
    }

    /// <summary>
    /// Kind of wrapper for button for DialogBox class.
    /// </summary>
    public class DialogButton
    {
        public string Text;
        public Action<DialogBox> Handler = null;
        public bool Enabled = true;

        public DialogButton(string p_text, Action<DialogBox> p_handler)
        {
            this.Text = p_text;
            this.Handler = p_handler;
        }
    }
    #endregion

    /// <summary>
    /// One shared style backs every dialog opened through this manager, so changing it affects all
    /// of them.
    /// </summary>
    static GuiDialogBoxManager()
    {
        msgTextStyle = new GUIStyle();
        msgTextStyle.wordWrap = true;
        msgTextStyle.alignment = TextAnchor.MiddleCenter;
        msgTextStyle.normal.textColor = Color.white;
    }

    // Access style for message text.
    private static GUIStyle msgTextStyle;


    #region Private methods

    /// <summary>
    /// Keeps a coroutine alive on the window manager for the dialog's lifetime; it ends the frame
    /// after Close.
    /// </summary>
    private static IEnumerator RunDialog(DialogBox dlg)
    {
		dlg.Show ();
        while (dlg.IsOpened)
        {
            yield return null;
        }
    }
    #endregion

    #region Public members

    /// <summary>
    /// Show message box with only OK button and delegate.
    /// Opening and closing window with message box.
    /// </summary>
    /// <param name="p_text"> Text of message. </param>
    /// <param name="p_caption">Caption of window with message box. </param>
    /// <param name="p_ok_handler">OK button handler.</param>
    public static void ShowDialogOk(string p_text, string p_caption, Action p_ok_handler = null)
    {
        var dlg = new DialogBox
        {
            MsgTextStyle = msgTextStyle
        };

        // Auto-close means the dialog is closed even when the handler throws or is null.
        dlg.Buttons.Add(CreateButton("OK", p_ok_handler, true)); 

        dlg.Caption = p_caption;
        dlg.Message = p_text;

        // Returns at once; the handler runs later, when the button is clicked.
        MonoBehaviourSingleton<GuiWindowManager>.I.StartCoroutine(RunDialog(dlg));
    }

    /// <summary>
    /// Show message box message box with YES and NO buttons and delegates.
    /// Opening and closing window with message box.
    /// </summary>
    /// <param name="p_text"> Text of message. </param>
    /// <param name="p_caption">Caption of window with message box. </param>
    /// <param name="p_yes_handler">YES button handler.</param>
    /// <param name="p_no_handler">NO button handler.</param>
    public static void ShowDialogYesNo(string p_text, string p_caption, Action p_yes_handler, Action p_no_handler)
    {
        var dlg = new DialogBox
        {
            MsgTextStyle = msgTextStyle
        };

        dlg.Buttons.Add(CreateButton("Yes", p_yes_handler, true));
        dlg.Buttons.Add(CreateButton("No", p_no_handler, true));

        dlg.Caption = p_caption;
        dlg.Message = p_text;

        MonoBehaviourSingleton<GuiWindowManager>.I.StartCoroutine(RunDialog(dlg));
    }

    #endregion

	/// <summary>
	/// With p_auto_close false the handler must not be null, since it is called without a check;
	/// with true, the dialog is closed in finally after the handler.
	/// </summary>
	private static DialogButton CreateButton(string p_text, Action p_handler, bool p_auto_close)
	{
		DialogButton button = null;
        if (!p_auto_close)
        {
            button = new DialogButton(p_text, (DialogBox dlg) =>
            {
                p_handler();
            });
        }
        else
        {
            button = new DialogButton(p_text, (DialogBox p_dlg) =>
            {
                try
                {
                    if (p_handler != null)
                    {
                        p_handler();
                    }
                }
                finally
                {
                    p_dlg.Close();
                }
            });
        }
		return button;
	}
}
