// Stand-in for the game's SteamWorkshopUploader (the workshop upload window of the level editor).
using UnityEngine;
using UnityEngine.UI;

public class SteamWorkshopUploader : MonoBehaviour
{
    public bool upload_clicked;
    public bool update_upload_clicked;
    public bool confirmed;
    public bool agreement_opened;
    public int last_parsed_desc = -1;
    public bool youtube_parsed;
    public int update_progress_checks;
    public string path_request;

    private GameObject fullwindow_obj;
    private CanvasGroup fullwindow_bg;
    private GameObject updatewindow_gameobject;
    private CanvasGroup updatewindow_canvasgroup;
    private GameObject popup_usererror_go;
    private CanvasGroup popup_usererror_cg;
    private GameObject confirm_gameobject;
    private GameObject popup_confirm_gameobject;
    private CanvasGroup confirm_canvasgroup;
    private GameObject loading_gameobject;
    private GameObject popup_agreement_gameobject;
    private GameObject popup_error_gameobject;
    private GameObject popup_congrats_update_gameobject;
    private GameObject popup_congrats_gameobject;
    private GameObject popup_congrats_closebutton;
    private Dropdown field_itemid;
    private InputField field_changenote;
    private Button btn_submitupdate;
    private InputField field_itemtitle;
    private InputField field_itemdescription;
    private InputField field_youtube;
    private Dropdown field_visibility;
    private Button btn_submit;
    private GameObject btn_open_updatewindow;
    private GameObject btn_close_primary;
    private GameObject mature_check;
    private InputField field_trackfolder;
    private InputField field_previewimgpath;
    private InputField field_updatefolder;

    private static void show(GameObject go, bool on) { if (go != null) go.SetActive(on); }

    public void openWorkshopUploader(bool open) { show(fullwindow_obj, open); }
    public void openUpdateWindow() { show(updatewindow_gameobject, true); }
    public void closeUpdateWindow() { show(updatewindow_gameobject, false); }
    public void hidePopupUserError() { show(popup_usererror_go, false); }
    public void clickConfirmConfirm() { confirmed = true; show(confirm_gameobject, false); }
    public void clickConfirmCancel() { show(confirm_gameobject, false); }
    public void openWorkshopAgreement() { agreement_opened = true; }

    public void hideResultPopup()
    {
        show(popup_agreement_gameobject, false);
        show(popup_error_gameobject, false);
        show(popup_congrats_update_gameobject, false);
        show(popup_congrats_gameobject, false);
    }

    public void toggleMatureContent() { if (mature_check != null) mature_check.SetActive(!mature_check.activeSelf); }
    public void clickUpload() { upload_clicked = true; }
    public void clickBtnUpdateUpload() { update_upload_clicked = true; }
    public void parseItemDescText(int field) { last_parsed_desc = field; }
    public void parseYoutubeURL() { youtube_parsed = true; }
    public void checkUpdateWindowProgress() { update_progress_checks++; }

    // The path choices open the file browser; the chosen path goes into the matching field.
    public void setContentPath() { choosePath("content", field_trackfolder); }
    public void setThumbnailPath() { choosePath("thumbnail", field_previewimgpath); }
    public void setUpdateContentPath() { choosePath("update", field_updatefolder); }

    private void choosePath(string what, InputField target)
    {
        path_request = what;
        SimpleFileBrowser.FileBrowser.PickMode mode = what == "thumbnail" ? SimpleFileBrowser.FileBrowser.PickMode.Files : SimpleFileBrowser.FileBrowser.PickMode.Folders;
        SimpleFileBrowser.FileBrowser.ShowLoadDialog(paths => { if (target != null) target.text = paths[0]; }, null, mode);
    }
}
