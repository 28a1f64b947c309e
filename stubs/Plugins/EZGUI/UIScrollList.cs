// Stand-in for EZ GUI's UIScrollList and UIListItemContainer: a vertical list of item objects
// made from a prefab, added, removed, counted, cleared and scrolled (nothing is drawn or clipped).
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour
{
	public Vector2 viewableArea;
	/// <summary>The item prefabs the list is authored with: each is added once the list wakes.</summary>
	public GameObject[] prefabItems;

	protected readonly List<IUIListObject> m_items = new List<IUIListObject>();
	protected float m_scrollPos;
	protected float m_contentExtent;
	protected bool m_controlIsEnabled = true;
	protected IUIListObject m_selected;

	protected virtual void Awake()
	{
		foreach (GameObject prefab in prefabItems ?? new GameObject[0])
			CreateItem(prefab);
	}

	public int Count
	{
		get { return m_items.Count; }
	}

	/// <summary>0 at the top of the list, 1 at its end.</summary>
	public float ScrollPosition
	{
		get { return m_scrollPos; }
		set { m_scrollPos = Mathf.Clamp01(value); }
	}

	/// <summary>How much of the content lies outside the viewable area.</summary>
	public float UnviewableArea
	{
		get { return Mathf.Max(0f, m_contentExtent - viewableArea.y); }
	}

	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set
		{
			m_controlIsEnabled = value;
			foreach (IUIListObject item in m_items)
				item.controlIsEnabled = value;
		}
	}

	public IUIListObject SelectedItem
	{
		get { return m_selected; }
		set { m_selected = value; }
	}

	/// <summary>Clones prefab, adds the clone's list item at the end and returns it.</summary>
	public IUIListObject CreateItem(GameObject prefab)
	{
		return CreateItem(prefab, m_items.Count);
	}

	public IUIListObject CreateItem(GameObject prefab, int position)
	{
		if (prefab == null)
			return null;
		GameObject go = (GameObject)Instantiate(prefab);
		go.SetActive(true);
		IUIListObject item = go.GetComponent<UIListItemContainer>();
		if (item == null)
		{
			Destroy(go);
			return null;
		}
		InsertItem(item, position);
		return item;
	}

	public void AddItem(GameObject itemGO)
	{
		if (itemGO != null)
			AddItem(itemGO.GetComponent<UIListItemContainer>());
	}

	public void AddItem(IUIListObject item)
	{
		if (item != null)
			InsertItem(item, m_items.Count);
	}

	protected void InsertItem(IUIListObject item, int position)
	{
		m_items.Remove(item);
		position = Mathf.Clamp(position, 0, m_items.Count);
		m_items.Insert(position, item);
		item.transform.parent = transform;
		item.gameObject.SetActive(true);
		UIListItemContainer c = item as UIListItemContainer;
		if (c != null)
			c.m_list = this;
		RepositionItems();
	}

	public IUIListObject GetItem(int index)
	{
		if (index < 0 || index >= m_items.Count)
			return null;
		return m_items[index];
	}

	public void RemoveItem(int index, bool destroy)
	{
		if (index >= 0 && index < m_items.Count)
			RemoveItem(m_items[index], destroy);
	}

	public void RemoveItem(IUIListObject item, bool destroy = false)
	{
		if (item == null || !m_items.Remove(item))
			return;
		if (m_selected == item)
			m_selected = null;
		UIListItemContainer c = item as UIListItemContainer;
		if (c != null)
			c.m_list = null;
		if (destroy)
			Destroy(item.gameObject);
		else
		{
			item.transform.parent = null;
			item.gameObject.SetActive(false);
		}
		RepositionItems();
	}

	public void ClearList(bool destroy)
	{
		while (m_items.Count > 0)
			RemoveItem(m_items[m_items.Count - 1], destroy);
		m_scrollPos = 0f;
	}

	/// <summary>Stacks the items downwards from the list's origin.</summary>
	public void RepositionItems()
	{
		float y = 0f;
		for (int i = 0; i < m_items.Count; i++)
		{
			float h = ItemExtent(m_items[i]);
			m_items[i].transform.localPosition = new Vector3(0f, -y - h * 0.5f, 0f);
			y += h;
		}
		m_contentExtent = y;
	}

	static float ItemExtent(IUIListObject item)
	{
		BoxCollider box = item.gameObject.GetComponent<BoxCollider>();
		return box != null ? box.size.y * item.transform.localScale.y : 0f;
	}

	public void UpdateCamera()
	{
		RepositionItems();
	}

	public void ScrollListTo(float pos, float scrollTime = 0f)
	{
		ScrollPosition = pos;
	}

	/// <summary>Scrolls so that the item at index comes to the top of the view.</summary>
	public void ScrollToItem(int index, float scrollTime = 0f)
	{
		if (index < 0 || index >= m_items.Count)
			return;
		float y = 0f;
		for (int i = 0; i < index; i++)
			y += ItemExtent(m_items[i]);
		float range = UnviewableArea;
		ScrollPosition = range > 0f ? y / range : 0f;
	}

	/// <summary>Snaps the list to the item nearest to the current scroll position.</summary>
	public void CalcSnapItem()
	{
		float target = m_scrollPos * UnviewableArea;
		float y = 0f;
		int best = -1;
		float bestDist = float.MaxValue;
		for (int i = 0; i < m_items.Count; i++)
		{
			if (Mathf.Abs(y - target) < bestDist)
			{
				bestDist = Mathf.Abs(y - target);
				best = i;
			}
			y += ItemExtent(m_items[i]);
		}
		if (best >= 0)
			ScrollToItem(best);
	}

	public void ScrollToItem(IUIListObject item, float scrollTime)
	{
		ScrollToItem(m_items.IndexOf(item), scrollTime);
	}
}

public class UIListItemContainer : ControlBase, IUIListObject
{
	internal UIScrollList m_list;

	/// <summary>The item's own label.</summary>
	public SpriteText TextObj
	{
		get { return spriteText; }
	}

	/// <summary>The list the item stands in: the one it was added to, else the one above it.</summary>
	public UIScrollList GetScrollList()
	{
		return m_list != null ? m_list : GetComponentInParent<UIScrollList>();
	}

	/// <summary>Looks the item's label up again among its children after they changed.</summary>
	public void ScanChildren()
	{
		if (spriteText == null)
			spriteText = GetComponentInChildren<SpriteText>();
	}

	public void AddChild(GameObject go)
	{
		go.transform.parent = transform;
		ScanChildren();
	}

	/// <summary>Stops the list clipping this item (nothing is clipped here).</summary>
	public void Unclip()
	{
	}

	/// <summary>An enabled item hands the event to its input delegates.</summary>
	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted || !m_controlIsEnabled)
			return;
		if (inputDelegate != null)
			inputDelegate(ref ptr);
		base.OnInput(ref ptr);
	}
}
