/*
 * Fills a fixed set of NGUI labels with translated text taken from a per-language JSON file and
 * switches that text at runtime. The language name, raw file text and parsed "translate" object
 * are static, so GetString works from any caller once a file is loaded, while the label references
 * belong to the component instance that Awake registers. LoadLanguageFile reads the stored
 * language name and parses its file; GetString looks keys up in the result; SetLanguage saves a
 * new name, reloads, and calls SwitchLanguage, which writes every label and then asks other scene
 * components to refresh their own text.
 */
using System;
using System.IO;
using System.Text;
using LitJson;
using UnityEngine;

public class Language : MonoBehaviour
{
    /// <summary>
    /// Each label below is assigned in the inspector and gets exactly one translation key in
    /// SwitchLanguage.
    /// </summary>
    [SerializeField]
    private UILabel file;
    [SerializeField]
    private UILabel newlab;
    [SerializeField]
    private UILabel open;
    [SerializeField]
    private UILabel saveas;
    [SerializeField]
    private UILabel export;
    [SerializeField]
    private UILabel import;
    [SerializeField]
    private UILabel exportc;
    [SerializeField]
    private UILabel edit;
    [SerializeField]
    private UILabel editor;
    [SerializeField]
    private UILabel language;
    [SerializeField]
    private UILabel build;
    [SerializeField]
    private UILabel baseMotion;
    [SerializeField]
    private UILabel customMotion;
    [SerializeField]
    private UILabel sortByName;
    [SerializeField]
    private UILabel sortByTime;
    [SerializeField]
    private UILabel delete;
    [SerializeField]
    private UILabel deleteConframDialog;
    [SerializeField]
    private UILabel dialogOK;
    [SerializeField]
    private UILabel dialogCancel;
    [SerializeField]
    private UILabel magnification;
    [SerializeField]
    private UILabel slow;
    [SerializeField]
    private UILabel normal;
    [SerializeField]
    private UILabel fast;
    [SerializeField]
    private UILabel MRmodify;
    [SerializeField]
    private UILabel MRdelete;
    [SerializeField]
    private UILabel MRcopy;
    [SerializeField]
    private UILabel MRapplySpeed;
    [SerializeField]
    private UILabel MRpastebefore;
    [SerializeField]
    private UILabel MRaddbefore;
    [SerializeField]
    private UILabel MRpasteafter;
    [SerializeField]
    private UILabel MRaddafter;
    [SerializeField]
    private UILabel MGdelete;
    [SerializeField]
    private UILabel MGcopy;
    [SerializeField]
    private UILabel MGpastebefore;
    [SerializeField]
    private UILabel MGaddbefore;
    [SerializeField]
    private UILabel MGpasteafter;
    [SerializeField]
    private UILabel MGaddafter;
    [SerializeField]
    private UILabel all;
    [SerializeField]
    private UILabel inverse;
    [SerializeField]
    private UILabel none;
    [SerializeField]
    private UILabel apply;
    [SerializeField]
    private UILabel confirm;
    [SerializeField]
    private UILabel cancel;
    [SerializeField]
    private UILabel ceId;
    [SerializeField]
    private UILabel ceName;
    [SerializeField]
    private UILabel ceDefault;
    [SerializeField]
    private UILabel ceDeviation;
    [SerializeField]
    private UILabel ceCorrection;
    [SerializeField]
    private UILabel ceMinimum;
    [SerializeField]
    private UILabel ceMaximum;
    [SerializeField]
    private UILabel ceReset;
    [SerializeField]
    private UILabel ceAllOutage;
    [SerializeField]
    private UILabel ceResetall;
    [SerializeField]
    private UILabel ceLoadFromFile;
    [SerializeField]
    private UILabel ceLoadFromRCU;
    [SerializeField]
    private UILabel ceSaveAsFile;
    [SerializeField]
    private UILabel ceWriteToRCU;
    [SerializeField]
    private UILabel ceConfirm;
    [SerializeField]
    private UILabel ceCancel;
    [SerializeField]
    private UILabel ceLId;
    [SerializeField]
    private UILabel ceLDefault;
    [SerializeField]
    private UILabel ceLDeviation;
    [SerializeField]
    private UILabel ceLMinimum;
    [SerializeField]
    private UILabel ceLMaximum;
    [SerializeField]
    private UILabel confOK;
    [SerializeField]
    private UILabel confCancel;
    [SerializeField]
    private UILabel confMsg;
    [SerializeField]
    private UILabel motorList;
    [SerializeField]
    private UILabel saveMsg;
    [SerializeField]
    private UILabel saveOK;
    [SerializeField]
    private UILabel saveCancel;
    [SerializeField]
    private UILabel inputName;
    [SerializeField]
    private UILabel alExists;
    [SerializeField]
    private UILabel inputNameOK;
    [SerializeField]
    private UILabel inputNameCancel;

    /// <summary>
    /// Stays empty until a file has been loaded; GetString relies on the empty value to decide
    /// whether the file still needs reading, and SetLanguage compares new names against it.
    /// </summary>
    private static string currentLanguage = string.Empty;
    /// <summary>
    /// Raw file text is kept so GetString can parse it again when json is null.
    /// </summary>
    private static string languageJson;
    private static string lanFilePath;
    /// <summary>
    /// Holds only the "translate" object of the file; null means nothing has been parsed yet.
    /// </summary>
    private static JsonData json;
    private static Language instance;

    private void Awake()
    {
        // Only the most recent component to wake is kept, so GetInstance returns null before any
        // Awake has run.
        instance = this;
    }

    public static Language GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// The path comes from the process working directory, not from a Unity data path; with
    /// "English" stored it reads &lt;working dir&gt;/Language/English.json as UTF-8. The language
    /// name comes from PlayerPrefs, with a fixed default when none has been saved.
    /// </summary>
    private static void LoadLanguageFile()
    {
        currentLanguage = PlayerPrefs.GetString("language", "简体中文");
        lanFilePath = Environment.CurrentDirectory + "/Language";
        languageJson = File.ReadAllText(lanFilePath + "/" + currentLanguage + ".json", Encoding.UTF8);
        json = JsonMapper.ToObject(languageJson)["translate"];
    }

    /// <summary>
    /// Loads the file lazily on first use, then indexes the "translate" object by key.
    /// </summary>
    public static string GetString(string key)
    {

        if (json == null)
        {
            if (string.IsNullOrEmpty(currentLanguage))
                LoadLanguageFile();
            json = JsonMapper.ToObject(languageJson)["translate"];
        }

        try
        {
            // A missing key or any other lookup error is caught below and yields an empty string,
            // so the label shows blank instead of failing.
            return json[key].ToString();
        }
        catch (Exception e)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Passing the name already in use returns at once, so no reload or label refresh happens.
    /// </summary>
    public void SetLanguage(string language)
    {
        if (language.Equals(currentLanguage))
            return;
        currentLanguage = language;

        // The preference has to be saved before LoadLanguageFile, because that method reads the
        // name back from PlayerPrefs instead of using currentLanguage; calling
        // SetLanguage("English") stores "English" and the reload then opens English.json.
        PlayerPrefs.SetString("language", language);
        PlayerPrefs.Save();
        LoadLanguageFile();
        // Passing false makes SwitchLanguage also refresh the other components that show
        // translated text.
        SwitchLanguage(false);
    }

    /// <summary>
    /// Called with the default true, it rewrites only the labels held here; called with false, it
    /// also refreshes the motor list, motion list, title and motion library.
    /// </summary>
    public void SwitchLanguage(bool init = true)
    {
        file.text = GetString("file");
        newlab.text = GetString("new");
        open.text = GetString("open");
        saveas.text = GetString("saveas");
        export.text = GetString("export motion set");
        import.text = GetString("import motion set");
        exportc.text = GetString("export c");
        edit.text = GetString("edit");
        editor.text = GetString("motion group editor");
        language.text = GetString("language");
        build.text = GetString("build");
        baseMotion.text = GetString("basic motion");
        customMotion.text = GetString("custom motion");
        sortByName.text = GetString("sort by name");
        sortByTime.text = GetString("sort by creation time");
        // Several labels share a key: "spacedelete" feeds delete, MRdelete and MGdelete, and
        // "confirm" and "cancel" feed every dialog button pair.
        delete.text = GetString("spacedelete");
        deleteConframDialog.text = GetString("deleteconfirmMsg");
        dialogOK.text =GetString("confirm");
        dialogCancel.text = GetString("cancel");

        magnification.text = GetString("magnification") ;
        slow.text = GetString("slow") ;
        normal.text = GetString("normal") ;
        fast.text = GetString("fast");

        MRmodify.text = GetString("spacemodify") ;
        MRdelete.text = GetString("spacedelete");
        MRcopy.text = GetString("spacecopy");
        MRapplySpeed.text = GetString("speed") ;
        MRpastebefore.text = GetString("pastebefore") ;
        MRaddbefore.text = GetString("addbefore") ;
        MRpasteafter.text = GetString("pasteafter") ;
        MRaddafter.text = GetString("addafter");

        MGdelete.text = GetString("spacedelete");
        MGcopy.text = GetString("spacecopy") ;
        MGpastebefore.text = GetString("pastebefore") ;
        MGaddbefore.text = GetString("addbefore") ;
        MGpasteafter.text = GetString("pasteafter") ;
        MGaddafter.text = GetString("addafter");

        all.text = GetString("all");
        inverse.text = GetString("inverse");
        none.text = GetString("none");

        apply.text = GetString("modify");
        confirm.text = GetString("confirm");
        cancel.text = GetString("cancel");

        ceId.text = GetString("id");
        ceName.text = GetString("name");
        ceDefault.text = GetString("Default angle");
        ceDeviation.text = GetString("Deviation") ;
        ceCorrection.text = GetString("Correction angle") ;
        ceMinimum.text = GetString("Minimum correction angle") ;
        ceMaximum.text = GetString("Maximum correction angle") ;
        ceReset.text = GetString("reset") ;
        ceResetall.text = GetString("resetall");
        ceLoadFromFile.text = GetString("Load from file");
        ceLoadFromRCU.text = GetString("Load from RCU");
        ceSaveAsFile.text = GetString("Save as file") ;
        ceWriteToRCU.text = GetString("Write to RCU");
        ceConfirm.text = GetString("confirm");
        ceCancel.text = GetString("cancel");

        ceLId.text = GetString("id");
        ceLDefault.text = GetString("Default angle");
        ceLDeviation.text = GetString("Correction angle");
        ceLMinimum.text = GetString("Minimum correction angle");
        ceLMaximum.text = GetString("Maximum correction angle");

        confOK.text = GetString("confirm");
        confCancel.text = GetString("cancel");
        confMsg.text = GetString("calibrationMsg") ;

        ceAllOutage.text = GetString("outageall");
        motorList.text = GetString("Motorlist");
        saveMsg.text = GetString("saveDialog");
        saveOK.text = GetString("confirm");
        saveCancel.text = GetString("cancel");
        inputName.text = GetString("motionName");
        inputNameOK.text = GetString("confirm");
        inputNameCancel.text = GetString("cancel");

        alExists.text = GetString("already exists");

        // FindObjectOfType returns one active instance of each type, so only that instance is
        // refreshed.
        if (init == false)
        {
            FindObjectOfType<MotorList>().RefreshLanguage();
            FindObjectOfType<MotionList>().RefreshLanguage();
            FindObjectOfType<Title>().RefreshTitleName();
            MotionLibTable motionLibTable = FindObjectOfType<MotionLibTable>();
            // The motion library is redrawn immediately only while it shows the "Default_Icon"
            // type; other types keep their current display.
            if(motionLibTable.CurrentType.Equals("Default_Icon"))
            motionLibTable.RefreshImme();
        }


    }

    
}
