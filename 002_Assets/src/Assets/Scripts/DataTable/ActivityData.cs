using System;
using System.Globalization;

// A row of the Activity table: an event shown as news mail while it runs. Times are UTC ("yyyy-MM-ddTHH:mm:ssZ").
public class ActivityData
{
	public ushort ID;
	public string StartTime;
	public string EndTime;

	public ActivityData()
	{
	}

	public ActivityData(ushort id)
	{
		ActivityData row = DataTableManager.GetData(EnumDataTables.Activity, id) as ActivityData;
		if (row != null)
		{
			ID = row.ID;
			StartTime = row.StartTime;
			EndTime = row.EndTime;
		}
	}

	public DateTime StartTimeUTC { get { return ToUTC(StartTime); } }
	public DateTime EndTimeUTC { get { return ToUTC(EndTime); } }

	static DateTime ToUTC(string time)
	{
		DateTime t;
		return DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out t) ? t : DateTime.MinValue;
	}
}
