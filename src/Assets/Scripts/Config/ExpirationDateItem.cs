/*
 * Sets an item's expiration to midnight on the next configured weekday after its start date.
 */
using Rebar.Config;
using Rebar.Util;
using System;
using System.Collections.Generic;

public class ExpirationDateItem : ExpirableItem {
    DayOfWeek BeginningOfWeek;
	public ExpirationDateItem(Dictionary<string,object> dict, int sortOrder) : base(dict, sortOrder) {
        // Defaults to Thursday when "date" is absent.
        BeginningOfWeek = dict.GetValueType<DayOfWeek>("date", DayOfWeek.Thursday);
    }

    public override DateTime CalculateExpirationDate(DateTime startDate) {
        // .Date drops the time of day.
        return TimeUtil.GetNextDateOnDayOfWeek(startDate, BeginningOfWeek).Date;
    }
}
