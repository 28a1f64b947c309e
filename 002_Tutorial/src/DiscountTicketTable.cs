/*
 * Loads the DiscountTicketTable game data and indexes its records by item type, wrapping each in a
 * DiscountTicketInfo that also holds a display order and a ProductInfo slot. Access goes through a
 * singleton that finds or creates a GameObject with this component. Awake claims the instance,
 * keeps it across scene loads and runs Init. SetProductInfo attaches shop data to records by
 * product code, and ClearProductInfo detaches it from all of them.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using obritia.Client;
using ProtoBuf;
using obritia.Shop;

public class DiscountTicketTable : MonoBehaviour 
{
	private List<obritia.Client.TableDiscountTicket.Record> _list;
	private Dictionary<uint, DiscountTicketInfo> _table = new Dictionary<uint, DiscountTicketInfo>();
	
	private MessageSerializer _serializer = new MessageSerializer();

	#region singleton
	private static DiscountTicketTable _instance = null;

	public static DiscountTicketTable Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType( typeof( DiscountTicketTable ) ) as DiscountTicketTable;
				
				// AddComponent runs Awake immediately, which already sets _instance; the second
				// search then finds the same component.
				if (_instance == null)
				{
					GameObject obj = new GameObject();
					obj.AddComponent<DiscountTicketTable>();
					obj.name = "DiscountTicketTable";
					
					_instance =	FindObjectOfType( typeof( DiscountTicketTable ) ) as DiscountTicketTable;
				}
			}	
			return _instance; 
		}	
	}	

	public static void DestroyInstance()
	{
		if( null != _instance )
		{
			Destroy( _instance.gameObject );
			_instance = null;
		}
	}
	#endregion singleton
	
	void Awake()
	{
		_instance = this;
		DontDestroyOnLoad( gameObject );
		DontDestroyOnLoad(this);
		Init();
	}
	
	public void Init()
	{
		// Init runs from Awake and may be called again; without this guard Dictionary.Add would
		// throw on keys that are already present.
		if (_table.Count > 0)
			return;
		
		System.IO.MemoryStream ms = AssetBundleManager.Instance.getGameData("DiscountTicketTable");
		
		TableDiscountTicket gameReader = null;
		try
		{
			gameReader = _serializer.Deserialize(ms, null, typeof(TableDiscountTicket)) as TableDiscountTicket;
		}
		catch
		{
			// A failed read leaves the table empty, so a later Init call tries again.
			return;
		}

		_list = gameReader.records;		
		
		// Order counts down from the record count: with 3 records, the first gets 3, then 2, then
		// 1.
		uint count = 0;

		foreach (TableDiscountTicket.Record  _record in _list)
		{
			// Two records with the same itemType make Add throw, leaving the rest of the list
			// unindexed.
			_table.Add(_record.itemType, new DiscountTicketInfo((uint)_list.Count - count, _record));
			count ++;
		}
	}

	public DiscountTicketInfo GetDiscountTicketInfo(uint i_Itemtype)
	{
		if(_table.ContainsKey(i_Itemtype))
			return _table[i_Itemtype];
		return null;
	}
	


	/// <summary>
	/// Matching is by productCode, so one product may attach to several tickets; tickets with no
	/// match keep their previous productInfo.
	/// </summary>
	public void SetProductInfo(ProductInfo i_ProductInfo)
	{
		foreach (KeyValuePair<uint, DiscountTicketInfo> _table_value in _table)
		{
			if(_table_value.Value.record.productCode == i_ProductInfo.productCode)
			{
				_table_value.Value.productInfo = i_ProductInfo;
			}
		}
	}
	
	public void ClearProductInfo()
	{
		foreach (KeyValuePair<uint, DiscountTicketInfo> _table_value in _table)
		{
			_table_value.Value.productInfo = null;
		}
	}
	
	public class DiscountTicketInfo
	{
		public uint order;
		public TableDiscountTicket.Record record;
		public ProductInfo productInfo = null;
		
		public DiscountTicketInfo(uint i_Order, TableDiscountTicket.Record i_cRecord)
		{
			order = i_Order;
			record = i_cRecord;
		}
	}
}
