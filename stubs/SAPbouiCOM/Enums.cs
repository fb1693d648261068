// Stand-in for the ERP client's COM UI API (SAPbouiCOM) and its company API (SAPbobsCOM): the
// client cannot run here. Only the members the executors call.
namespace SAPbouiCOM
{
    /// <summary>
    /// Only some of the client's event types are here; the client also has others, such as
    /// et_GOT_FOCUS, which nothing here can raise.
    /// </summary>
    public enum BoEventTypes { et_ITEM_PRESSED = 1, et_KEY_DOWN = 2, et_COMBO_SELECT = 5, et_CLICK = 6, et_DOUBLE_CLICK = 7, et_MATRIX_LINK_PRESSED = 8, et_VALIDATE = 10, et_FORM_LOAD = 16, et_FORM_CLOSE = 17, et_MENU_CLICK = 32 }
    public enum BoProgressBarEventTypes { pbet_ProgressBarCreated = 0, pbet_ProgressBarStopped = 1, pbet_ProgressBarReleased = 2 }
    public enum BoFormItemTypes { it_BUTTON = 4, it_STATIC = 8, it_EDIT = 16, it_FOLDER = 99, it_RECTANGLE = 100, it_COMBO_BOX = 113, it_LINKED_BUTTON = 116, it_PICTURE = 117, it_EXTEDIT = 118, it_CHECK_BOX = 121, it_OPTION_BUTTON = 122, it_MATRIX = 127, it_GRID = 128 }
    public enum BoCellClickType { ct_Regular = 1, ct_Double = 2, ct_Linked = 3 }
    public enum BoFormMode { fm_FIND_MODE = 0, fm_OK_MODE = 1, fm_UPDATE_MODE = 2, fm_ADD_MODE = 3, fm_VIEW_MODE = 4, fm_PRINT_MODE = 5, fm_EDIT_MODE = 6 }
    public enum BoFormStateEnum { fs_Minimized = 1, fs_Maximized = 2, fs_Restore = 3 }
    public enum BoFormBorderStyle { fbs_None = 0, fbs_Fixed = 1, fbs_Sizable = 2, fbs_Floating = 3 }
    public enum BoCreatableObjectType { cot_FormCreationParams = 0 }
    public enum BoDataType { dt_SHORT_TEXT = 0, dt_LONG_TEXT = 1 }
    public enum BoSearchKey { psk_Index = 0, psk_ByValue = 1, psk_ByDescription = 2 }
    public enum BoModifiersEnum { mt_None = 0, mt_SHIFT = 1, mt_CTRL = 2, mt_ALT = 4 }
}
