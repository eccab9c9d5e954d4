using System;
using System.Collections.Generic;
using UnityEngine;

// Loads the data tables (JSON files, updated copies first, else those in Resources/Data) and serves their rows by id.
public class DataTableManager
{
	private static DataTableManager m_instance;
	private Dictionary<EnumDataTables, List<object>> m_tables = new Dictionary<EnumDataTables, List<object>>();
	private Dictionary<EnumDataTables, Dictionary<int, object>> m_rows = new Dictionary<EnumDataTables, Dictionary<int, object>>();

	public static DataTableManager Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new DataTableManager();
				m_instance.ReloadAllData();
			}
			return m_instance;
		}
	}

	public void ReloadAllData()
	{
		m_tables.Clear();
		m_rows.Clear();
		foreach (EnumDataTables table in Enum.GetValues(typeof(EnumDataTables)))
		{
			string file = EnumClassValue.GetFileName(table);
			string text = ResourceCenter.LoadText(file);
			if (string.IsNullOrEmpty(text))
			{
				TextAsset asset = Resources.Load("Data/" + file) as TextAsset;
				text = asset != null ? asset.text : "[]";
			}
			object rows = null;
			DataUtility.DeserializeObject(EnumClassValue.GetClassType(table), text, ref rows);
			List<object> list = rows as List<object> ?? new List<object>();
			Dictionary<int, object> byId = new Dictionary<int, object>();
			foreach (object row in list)
			{
				int id = Convert.ToInt32(row.GetType().GetField("ID").GetValue(row));
				if (table != EnumDataTables.RandomBox)
					byId[id] = row;
				else if (byId.ContainsKey(id))
					((List<object>)byId[id]).Add(row);
				else
					byId[id] = new List<object> { row };
			}
			m_tables[table] = list;
			m_rows[table] = byId;
		}
	}

	// A row, or for RandomBox the list of rows of that box id; null when missing.
	public static object GetData(EnumDataTables table, int id)
	{
		object row;
		return Instance.m_rows[table].TryGetValue(id, out row) ? row : null;
	}

	public static List<object> GetAllDataOfOneType(EnumDataTables table)
	{
		return Instance.m_tables[table];
	}

	public static bool ContainData(EnumDataTables table, int id)
	{
		return Instance.m_rows[table].ContainsKey(id);
	}

	public static string GetString(int id)
	{
		StringData data = GetData(EnumDataTables.String, id) as StringData;
		return data != null ? data.Text : id.ToString();
	}

	public static int GetConstantValue(ushort id)
	{
		ConstantData data = GetData(EnumDataTables.Constant, id) as ConstantData;
		return data != null ? data.Numerical : 0;
	}

	// Copies the columns of a row into an object of the row's class or a class derived from it.
	public static void CopyRow(object row, object target)
	{
		if (row == null)
			return;
		foreach (var field in row.GetType().GetFields())
			field.SetValue(target, field.GetValue(row));
	}
}
