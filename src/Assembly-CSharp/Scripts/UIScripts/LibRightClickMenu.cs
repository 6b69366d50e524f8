/*
 * A right-click menu for the motion library. It shows either the sort section or the item section,
 * and deleting an item goes through a confirm step before the table is called. The sort choice is
 * stored per robot name in PlayerPrefs and the table is refreshed. A background press, or the end
 * of any action, hides the dialog controller.
 */
using UnityEngine;

public class LibRightClickMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject sortPart;
    [SerializeField]
    private GameObject itemPart;
    [SerializeField]
    private GameObject confirmPart;
    [SerializeField]
    private MotionLibTable table;

    void Start()
    {
        UIEventListener.Get(gameObject).onPress = OnBgPress;
    }

    void OnBgPress(GameObject go, bool press)
    {
        if (press)
        {
            Cancel();
        }
    }

    public void Show(object param)
    {
        // Only the exact string "sort" shows the sort section; MotionLib passes itself, which
        // shows the item section.
        bool sort = "sort".Equals(param);
        sortPart.SetActive(sort);
        itemPart.SetActive(!sort);
        confirmPart.SetActive(false);
    }

    public void SortByName()
    {
        SetSortType("name");
    }

    public void SortByTime()
    {
        SetSortType("time");
    }

    void SetSortType(string type)
    {
        // The key includes the robot name, e.g. "SortType_" plus that name, so each robot keeps
        // its own order.
        PlayerPrefs.SetString("SortType_" + Main.GetMain().GetRobotName(), type);
        PlayerPrefs.Save();
        Cancel();
        table.RefreshImme();
    }

    public void Delete()
    {
        itemPart.SetActive(false);
        confirmPart.SetActive(true);
    }

    public void ConfirmDelete()
    {
        Cancel();
        table.Delete();
    }

    public void Cancel()
    {
        Main.GetMain().dcl.Hide();
    }
}
