namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// Aggregated returned value which control will process your message.
    /// </summary>
    public enum enumDialogCodes
    {
        /// <summary>
        /// If this bit is set, the application receives all arrow key input; 
        /// otherwise, the dialog manager processes arrow key input intended for the control.
        /// </summary>
        DLGC_WANTARROWS = 0x0001,

        /// <summary>
        /// If this bit is set, the application receives all TAB key input; 
        /// otherwise, the dialog manager handles TAB key input to move among the control’s items.
        /// </summary>
        DLGC_WANTTAB = 0x0002,

        /// <summary>
        /// If this bit is set, the application receives all keyboard input; 
        /// otherwise, the dialog manager processes keyboard input intended for the control.
        /// </summary>
        DLGC_WANTALLKEYS = 0x0004,

        /// <summary>
        /// If this bit is set, the application receives keyboard input in a WM_GETDLGCODE message; 
        /// otherwise, the dialog manager processes keyboard input intended for the control.
        /// </summary>
        DLGC_WANTMESSAGE = DLGC_WANTALLKEYS,

        /// <summary>
        /// If this bit is set, the control uses text selection and does not use accelerators; 
        /// otherwise, the dialog manager processes text selection when the control contains text and an accelerator is indicated.
        /// </summary>
        DLGC_HASSETSEL = 0x0008,

        /// <summary>
        /// If this bit is set, the application receives keyboard input intended for the default 
        /// (WS_STYLE &amp; BS_DEFPUSHBUTTON) push button and processes it as an unsigned integer button; 
        /// otherwise, the dialog manager processes keyboard input intended for the push button and provides selection notification.
        /// </summary>
        DLGC_DEFPUSHBUTTON = 0x0010,

        /// <summary>
        /// If this bit is set, the application receives keyboard input intended for a non-default 
        /// (WS_STYLE &amp; ~BS_DEFPUSHBUTTON) push button provides selection notification; 
        /// otherwise, the dialog manager processes keyboard input intended for the push button.
        /// </summary>
        DLGC_UNDEFPUSHBUTTON = 0x0020,

        /// <summary>
        /// If this bit is set, the application receives keyboard input intended for the button and processes it 
        /// like a radio button and provides selection notification; otherwise, the dialog manager processes 
        /// keyboard input intended for the control.
        /// </summary>
        DLGC_RADIOBUTTON = 0x0040,

        /// <summary>
        /// If this bit is set, the application receives all WM_CHAR input in the WM_GETDLGCODE message; 
        /// otherwise, the dialog manager processes WM_CHAR input intended for the control.
        /// </summary>
        DLGC_WANTCHARS = 0x0080,

        /// <summary>
        /// If this bit is set, the control is not normally affected by user input.
        /// </summary>
        DLGC_STATIC = 0x0100,

        /// <summary>
        /// If this bit is set, the control is any button (static, owner-drawn, 
        /// push-button, check box, or radio button). If a control is a member of class
        /// BUTTON, then it does not need to set this flag in its WM_GETDLGCODE handler.
        /// </summary>
        DLGC_BUTTON = 0x2000
    }
}
