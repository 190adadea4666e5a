/*
 * Keeps a list of UI panels and shows one panel, plus the panels listed as its friends, while
 * hiding all the others. Start wires each reference's button to switch to the panel index that
 * reference points at. References and friends hold indexes into panels, and WillDelete shifts them
 * before an entry is removed so they keep pointing at the same panels. Awake keeps the first
 * instance as the singleton and destroys any later one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AllPanels : MonoBehaviour
{
    public static AllPanels singleton;

    public List<Panel> panels;
    public bool immortal;
    // Use this for initialization
    void Awake()
    {
        // The immortal flag is applied before the singleton check.
        if (immortal)
            DontDestroyOnLoad(gameObject);
        // The first instance to wake becomes the singleton; any later one destroys its own
        // GameObject.
        if (singleton == null)
            singleton = this;
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// Call before removing panels[i]. Indexes to the removed panel fall back to 0 and higher ones
    /// move down by one. For i = 2: to = 2 becomes 0, to = 5 becomes 4, and to = 1 stays 1.
    /// </summary>
    public void WillDelete(int i)
    {
        for (int j = 0; j < panels.Count; j++)
        {
            if (panels[j].refs != null)
            {
                for (int k = 0; k < panels[j].refs.Count; k++)
                {
                    if (panels[j].refs[k].to == i) panels[j].refs[k].to = 0;
                    else if (panels[j].refs[k].to > i) panels[j].refs[k].to--;
                }
            }

            if (panels[j].friends != null)
            {
                for (int k = 0; k < panels[j].friends.Count; k++)
                {
                    if (panels[j].friends[k] == i) panels[j].friends[k] = 0;
                    else if (panels[j].friends[k] > i) panels[j].friends[k]--;
                }
            }
        }
    }

    void Start()
    {
        foreach (Panel item in panels)
        {
            if (item.refs != null)
            {
                foreach (Panel.Reference item2 in item.refs)
                {
                    if (item2.btn != null)
                    {
                        // The listener reads captured.to at click time, so later index shifts from
                        // WillDelete are seen.
                        Panel.Reference captured = item2;
                        item2.btn.onClick.AddListener(() => EnableSinglePanel(captured.to));
                    }
                }
            }
        }
    }

    /// <summary>
    /// index and every friends entry must be valid indexes into panels, and friends must not be
    /// null.
    /// </summary>
    public void EnableSinglePanel(int index)
    {
        foreach (Panel item in panels)
        {
            item.panel.SetActive(false);
        }
        panels[index].panel.SetActive(true);
        foreach(int item in panels[index].friends)
        {
            panels[item].panel.SetActive(true);
        }
    }

    [System.Serializable]
    public class Panel
    {
        public GameObject panel;
        public List<Reference> refs;
        public List<int> friends;

        [System.Serializable]
        public class Reference
        {

            public int to;
            public Button btn;
        }
    }
}
