/*
 * Drives a spreadsheet-like editor for motion data. Show fills a grid of column headers, one
 * EditMotionItem row per motion and one row-number label per motion. Objects from earlier calls
 * are reused, leftovers are deactivated and only the shortfall is instantiated. Clicking a header
 * or a row number selects a whole column or row, and holding Ctrl adds to or removes from the
 * current selection. currentSelectLabs is the shared list of selected cells that the selection
 * methods and Apply all work on. OK writes each row's angles back into the motions before closing,
 * and Update keeps the header and number strips scrolled in step with the table.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MotionTableEdit : MonoBehaviour
{

    public UIWidget bg;

    /// <summary>
    /// The table scrolls on its own, and Update copies its x position to the title strip and its y
    /// position to the number strip, so headers and row numbers stay aligned with the cells.
    /// </summary>
    public UIScrollView tableScrollView;
    public UIScrollView titleScrollView;
    public UIScrollView numScrollView;

    /// <summary>
    /// Clip offsets follow the same split as the scroll views: the title panel takes the table's x
    /// offset and the label panel takes its y offset.
    /// </summary>
    public UIPanel tablePanel;
    public UIPanel titlePanel;
    public UIPanel labPanle;

    /// <summary>
    /// Holds the batch amount that Apply adds, subtracts or assigns to the selected cells.
    /// </summary>
    public UIInput input;

    public UISlider lr;

    /** 选中与未选中的颜色*/
    public static Color selectedColor = new Color(1, 1, 1, 1);
    public static Color notSelectedColor = new Color(1, 1, 1, 0.004f);

    /** 动作数量*/
    private int num;

    /** 标题*/
    private List<UISprite> titleItems = new List<UISprite>();

    /** 动作*/
    private List<EditMotionItem> emis = new List<EditMotionItem>();

    /** 动作序号*/
    private List<UILabel> labs = new List<UILabel>();

    /** 当前选中的label*/
    private List<UILabel> currentSelectLabs = new List<UILabel>();

    void Start()
    {
        // Makes the batch field submit its value when it loses focus, not only when Enter is
        // pressed.
        input.submitOnUnselect = true;
    }

    /// <summary>
    /// 动作编辑界面
    /// </summary>
    /// <param name="names">动作名字</param>
    /// <param name="ms">table表数据</param>
    public void Show(string[] names, Motion[] ms)
    {
        // num must be set before InitLabs, which sizes the number column from it. The old
        // selection is cleared before the rows are rebuilt so no highlighted cell stays in
        // currentSelectLabs.
        SetOriScrollViewPosition();
        num = ms.Length;

        RemoveAllSelected();

        lr.value = 0;

        InitBatch();
        InitTitles(names);
        InitTables(ms);
        InitLabs();
        StartCoroutine(SetScrollViewMoveMent());
    }

    /// <summary>
    /// Waits half a second after Show so the scroll bars reflect the new content before the
    /// movement mode is chosen from them.
    /// </summary>
    IEnumerator SetScrollViewMoveMent()
    {
        yield return new WaitForSeconds(0.5f);

        // A scroll bar at full alpha is taken to mean the content overflows on that axis. Both
        // visible gives free movement with the wheel disabled, only horizontal gives horizontal
        // movement, and anything else falls back to vertical.
        if (tableScrollView.horizontalScrollBar.alpha == 1 && tableScrollView.verticalScrollBar.alpha == 1)
        {
            tableScrollView.movement = UIScrollView.Movement.Unrestricted;
            tableScrollView.scrollWheelFactor = 0f;
        }else if (tableScrollView.horizontalScrollBar.alpha == 1)
        {
            tableScrollView.movement = UIScrollView.Movement.Horizontal;
            tableScrollView.scrollWheelFactor = 0.5f;
        }
        else
        {
            tableScrollView.movement = UIScrollView.Movement.Vertical;
            tableScrollView.scrollWheelFactor = 0.5f;
        }
        // Scroll bars are reset again after the movement mode changes.
        SetOriScrollViewPosition();
    }

    private void InitBatch()
    {
        input.value = "0";
        // Sets the batch value to 0 and switches on the toggle at index 2 of UIToggle.list, which
        // depends on that toggle's position in the list.
        UIToggle.list[2].Set(true, true);
    }

    /// <summary>
    /// 初始化标题
    /// </summary>
    /// <param name="names">动作名字</param>
    private void InitTitles(string[] names)
    {

        //动作数量变多
        GameObject go = null;
        // Header pool: headers past names.Length are hidden and missing ones are created. Each new
        // header is named with its column index so OnTitleClicked can parse the index back.
        if (titleItems.Count >= names.Length)
        {
            for (int i = names.Length; i < titleItems.Count; i++)
            {
                titleItems[i].gameObject.SetActive(false);
            }
        }
        else
        {
            for (int i = titleItems.Count; i < names.Length; i++)
            {
                go = Instantiate(Resources.Load("Prefab/MotionEditTitleItem")) as GameObject;
                go.name = i.ToString();
                UISprite sp = go.GetComponent<UISprite>();
                go.transform.parent = titleScrollView.transform;
                go.transform.localScale = Vector3.one;
                // Headers sit side by side at sprite width times index, so a width of 80 puts
                // column 3 at x 240.
                go.transform.localPosition = new Vector3(sp.width * i, 0);
                titleItems.Add(sp);
                UIEventListener.Get(sp.gameObject).onPress = OnTitleClicked;
            }
        }

        for (int i = 0; i < titleItems.Count; i++)
        {
            // Index 0 of GetComponentsInChildren is the header's own sprite, so index 1 is its
            // first child sprite. That sprite is hidden on the last visible column and shown on
            // every other header, including hidden pooled ones.
            titleItems[i].GetComponentsInChildren<UISprite>(true)[1].alpha = i == names.Length - 1 ? 0 : 1;
        }

        //设置文本
        for (int i = 0; i < names.Length; i++)
        {
            titleItems[i].gameObject.SetActive(true);
            titleItems[i].GetComponentInChildren<UILabel>().text = Language.GetString(names[i]);
        }
    }

    /// <summary>
    /// 初始化table
    /// </summary>
    /// <param name="ms"></param>
    private void InitTables(Motion[] ms)
    {
        // Row pool works like the header pool. New rows are stacked 30 units apart, so row 4 sits
        // at y -120.
        if (emis.Count >= ms.Length)
        {
            for (int i = ms.Length; i < emis.Count; i++)
            {
                emis[i].gameObject.SetActive(false);
            }
        }
        else
        {
            for (int i = emis.Count; i < ms.Length; i++)
            {
                GameObject go = Instantiate(Resources.Load("Prefab/MotionEditTableItem")) as GameObject;
                go.transform.parent = tableScrollView.transform;
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = new Vector3(0, -30*i);
                EditMotionItem emi = go.GetComponent<EditMotionItem>();
                emis.Add(emi);
            }
        }

        for (int i = 0; i < ms.Length; i++)
        {
            // Each reused row is cleared of any selection before it is shown and given its new
            // index and motion.
            emis[i].SetSelect(false, -1);
            emis[i].gameObject.SetActive(true);
            emis[i].SetData(i, ms[i]);
        }
    }

    /// <summary>
    /// 生成序号
    /// </summary>
    private void InitLabs()
    {
        // Number-label pool is sized by num. Labels are named with their 0-based row index for
        // OnLabClicked, while their text shows the 1-based row number.
        if (labs.Count >= num)
        {
            for (int i = num; i < labs.Count; i++)
            {
                labs[i].gameObject.SetActive(false);
            }
        }
        else
        {
            for (int i = labs.Count; i < num; i++)
            {
                GameObject go = Instantiate(Resources.Load("Prefab/MotionEditNumItem")) as GameObject;
                go.name = i.ToString();

                go.transform.parent = numScrollView.transform;
                go.transform.localScale = Vector3.one;
                // Labels sit 25 units below their row's line, so row 2 (row at -60) gets its label
                // at -85.
                go.transform.localPosition = new Vector3(0, -25 - 30 * i);
                UILabel lab = go.GetComponent<UILabel>();
                labs.Add(lab);
                UIEventListener.Get(lab.gameObject).onPress = OnLabClicked;
            }
        }

        for (int i = 0; i < num; i++)
        {
            labs[i].gameObject.SetActive(true);
            labs[i].text = (i + 1).ToString();
        }

    }

    /// <summary>
    /// 表头点击
    /// </summary>
    /// <param name="go"></param>
    private void OnTitleClicked(GameObject go, bool press)
    {
        if (press)
        {
            // With no motions there are no cells to select.
            if (num == 0)
                return;

            int n = int.Parse(go.name);
            // Whether the column was already fully selected is read before anything changes, and
            // that decides whether the click adds or removes.
            bool isAllSelected = CheckRowAndColumn(false, n);
            // With Ctrl held, the click toggles this column within the existing selection and
            // leaves other cells alone.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                if (isAllSelected)
                {
                    // Removal walks every pooled row but only touches cells that are actually in
                    // the list.
                    for (int i = 0; i < emis.Count; i++)
                    {
                        UILabel ul = emis[i].GetLab(n);

                        if (currentSelectLabs.Contains(ul))
                        {
                            emis[i].SetSelect(false, n);
                            currentSelectLabs.Remove(ul);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < emis.Count; i++)
                    {
                        // Inactive pooled rows are skipped, so hidden rows never join the
                        // selection.
                        if (!emis[i].gameObject.activeInHierarchy)
                            continue;
                        UILabel ul = emis[i].GetLab(n);
                        if (!currentSelectLabs.Contains(ul))
                        {
                            emis[i].SetSelect(true, n);
                            currentSelectLabs.Add(ul);
                        }
                    }
                }
            }
            else
            {
                // Without Ctrl, everything is cleared first and the column is selected unless it
                // was already fully selected. A second click on a full column therefore leaves
                // nothing selected.
                RemoveAllSelected();
                if (!isAllSelected)
                {
                    for (int i = 0; i < emis.Count; i++)
                    {
                        if (!emis[i].gameObject.activeInHierarchy)
                            continue;
                        UILabel ul = emis[i].GetLab(n);
                        if (!currentSelectLabs.Contains(ul))
                        {
                            emis[i].SetSelect(true, n);
                            currentSelectLabs.Add(ul);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// 序号选中
    /// </summary>
    /// <param name="go"></param>
    /// <param name="press"></param>
    private void OnLabClicked(GameObject go, bool press)
    {
        if (press)
        {
            // The row index is parsed from the label's name, set in InitLabs.
            int n = int.Parse(go.name);
            bool isAllSelected = CheckRowAndColumn(true, n);

            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                if (isAllSelected)
                {
                    // SetSelect with column -1 acts on the whole row and returns its labels. Those
                    // labels are then removed from, or added to, the shared list without
                    // duplicates.
                    List<UILabel> ls = emis[n].SetSelect(false, -1);
                    for (int i = 0; i < ls.Count; i++)
                    {
                        if (currentSelectLabs.Contains(ls[i]))
                        {
                            currentSelectLabs.Remove(ls[i]);
                        }
                    }
                }
                else
                {
                    List<UILabel> ls = emis[n].SetSelect(true, -1);
                    for (int i = 0; i < ls.Count; i++)
                    {
                        if (!currentSelectLabs.Contains(ls[i]))
                        {
                            currentSelectLabs.Add(ls[i]);
                        }
                    }
                }
            }
            else
            {

                RemoveAllSelected();
                if (!isAllSelected)
                {
                    List<UILabel> ls = emis[n].SetSelect(true, -1);
                    for (int i = 0; i < ls.Count; i++)
                    {
                        if (!currentSelectLabs.Contains(ls[i]))
                        {
                            currentSelectLabs.Add(ls[i]);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// 检查单列或单行是否已经全部选中
    /// </summary>
    /// <param name="row">是否为序号</param>
    /// <param name="n">序号或者动作序号</param>
    /// <returns></returns>
    private bool CheckRowAndColumn(bool row, int n)
    {
        // For a row, the row item answers itself. For a column, the result is true only when every
        // active row's cell in column n is in the list, so with no active rows it returns true.
        if (row)//序号
        {
            return emis[n].CheckRow();
        }
        else//标题
        {
            for (int i = 0; i < emis.Count; i++)
            {
                if (!emis[i].gameObject.activeInHierarchy)
                    continue;
                if (!currentSelectLabs.Contains(emis[i].GetLab(n)))
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// 取消所有选中
    /// </summary>
    public void RemoveAllSelected()
    {
        // Unselecting is done by tinting: each selected cell's child sprite goes to
        // notSelectedColor before the list is emptied.
        if (currentSelectLabs.Count > 0)
        {
            for (int i = 0; i < currentSelectLabs.Count; i++)
            {
                UISprite sp = currentSelectLabs[i].GetComponentInChildren<UISprite>();
                sp.color = notSelectedColor;
            }
        }
        currentSelectLabs.Clear();
    }

    /// <summary>
    /// 全选
    /// </summary>
    public void SelectAll()
    {
        // The list is rebuilt from the labels that each active row reports after selecting all of
        // its cells.
        currentSelectLabs.Clear();
        for (int i = 0; i < emis.Count; i++)
        {
            if (!emis[i].gameObject.activeInHierarchy)
                continue;
            currentSelectLabs.AddRange(emis[i].SetSelect(true, -1));
        }
    }

    /// <summary>
    /// 反向选择
    /// </summary>
    public void InvertSelect()
    {
        // Each active row flips its own cells, and the labels it returns become the new contents
        // of the shared list.
        currentSelectLabs.Clear();
        for (int i = 0; i < emis.Count; i++)
        {
            if (!emis[i].gameObject.activeInHierarchy)
                continue;
            currentSelectLabs.AddRange(emis[i].InvertSelect());
        }
    }

    /// <summary>
    /// 选中(取消选中)目标
    /// </summary>
    /// <param name="select">是否选中</param>
    /// <param name="ls"></param>
    public void SelectItem(bool select, List<UILabel> ls)
    {
        // Lets a row report cells it changed itself. Adding skips labels already present and
        // removing skips absent ones, so the list never holds duplicates.
        for (int i = 0; i < ls.Count; i++)
        {
            if (select)
            {
                if (!currentSelectLabs.Contains(ls[i]))
                {
                    currentSelectLabs.Add(ls[i]);
                }
            }
            else
            {
                if (currentSelectLabs.Contains(ls[i]))
                {
                    currentSelectLabs.Remove(ls[i]);
                }
            }
        }
    }

    /// <summary>
    /// 初始化视口到原始位置
    /// </summary>
    public void SetOriScrollViewPosition()
    {
        // Setting both scroll bars to 0 returns the table view to its starting corner.
        tableScrollView.horizontalScrollBar.value = 0;
        tableScrollView.verticalScrollBar.value = 0;
    }

    void Update()
    {
        // Runs every frame so the header and number strips follow any drag of the table.
        titleScrollView.transform.localPosition = new Vector3(tableScrollView.transform.localPosition.x, titleScrollView.transform.localPosition.y);
        numScrollView.transform.localPosition = new Vector3(numScrollView.transform.localPosition.x, tableScrollView.transform.localPosition.y);

        titlePanel.clipOffset = new Vector2(tablePanel.clipOffset.x, 0);
        labPanle.clipOffset = new Vector2(0, tablePanel.clipOffset.y);
    }

    public void Hide()
    {
        Main.GetMain().dcl.Hide();
    }

    public void OK()
    {
        StartCoroutine(HideDelay());
    }

    IEnumerator HideDelay()
    {
        // bg is hidden for one frame before Modify runs, and restored just before the dialog
        // closes.
        bg.alpha = 0;
        yield return null;
        Modify();
        bg.alpha = 1;
        Hide();
    }

    private void Modify()
    {
        // Row i is written back to motion i, so the list and the rows are matched by position.
        // Angles go through ConvertToUnityAngles, and false is passed as SaveData's second
        // argument.
        List<Motion> motions = Main.GetMain().motionList.Motions;
        for (int i = 0; i < motions.Count; i++)
        {
            motions[i].SaveData(Main.GetMain().motorList.ConvertToUnityAngles(emis[i].GetAngles()),false);
        }
    }

    public void Cancel()
    {
        Hide();
    }

    public void Apply()
    {
        // Does nothing unless the batch value parses as an integer. The operation comes from the
        // name of the active toggle in group 1.
        if (!int.TryParse(input.value, out _))
            return;
        switch (UIToggle.GetActiveToggle(1).name)
        {
            case "+":

                // Adds to each cell, subtracts from it, or overwrites it: a cell holding 120 with
                // a batch value of 15 becomes 135, 105 or 15. Cell texts go through int.Parse, so
                // each selected cell must hold an integer. A toggle name other than these three
                // leaves the cells unchanged.
                for (int i = 0; i < currentSelectLabs.Count; i++)
                {
                    currentSelectLabs[i].text = (int.Parse(currentSelectLabs[i].text) + int.Parse(input.value)).ToString();
                }

                break;
            case "-":
                for (int i = 0; i < currentSelectLabs.Count; i++)
                {
                    currentSelectLabs[i].text = (int.Parse(currentSelectLabs[i].text) - int.Parse(input.value)).ToString();
                }
                break;
            case "=":
                for (int i = 0; i < currentSelectLabs.Count; i++)
                {
                    currentSelectLabs[i].text = int.Parse(input.value).ToString();
                }
                break;
        }
    }

}
