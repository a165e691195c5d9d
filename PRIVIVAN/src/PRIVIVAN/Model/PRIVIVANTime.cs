/*
 * Represents an in-game moment as a count of seconds in timestamplong and derives a float day
 * count, clock fields and a calendar from it. A year has 365 days: twelve 30-day months plus a
 * thirteenth month of five days. Seasons, weekdays and localized date and time texts are built on
 * top of that calendar. Comparisons use only the long value.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace PRIVIVAN.Model {
	[System.Serializable]
	public class PRIVIVANTime 
	{
		
		public static bool operator > (PRIVIVANTime v1, PRIVIVANTime v2) { return (v1.timestamplong > v2.timestamplong);}
		public static bool operator < (PRIVIVANTime v1, PRIVIVANTime v2) { return (v1.timestamplong < v2.timestamplong);}
		public static bool operator <= (PRIVIVANTime v1, PRIVIVANTime v2) { return (v1.timestamplong <= v2.timestamplong);}
		public static bool operator >= (PRIVIVANTime v1, PRIVIVANTime v2) { return (v1.timestamplong >= v2.timestamplong);}
		
		public static readonly float oneHour = (1f/24f);
		public static readonly long oneHourLong = 3600;
		public static readonly float oneMinute = (1f/1440f);
		public static readonly long oneMinuteLong = 60;
		public static readonly long oneDay = 86400;
		
		public static readonly int WINTER = 4;
		public static readonly int SPRING = 1;
		public static readonly int SUMMER = 2;
		public static readonly int AUTUMN = 3;
		private int monthstart = 21;

		// WARNING: Never do math with PRIVIVANTimes without converting to long or float. Order of operations might screw things up royally.		
		//  Instead use float timestamp for around 5ms precision, or long timestamp for precision

		[XmlIgnore()]
		public float timestamp {
			// Gives days as a float: the whole days plus the fraction of the current day. The
			// setter floors days times 86400 to whole seconds, so 1.5 stores 129600.
			get {
				return timeFraction + dateFraction;
			}
			set {
				UpdateTSLong(value);
			}
		}
		
		public long timestamplong;
		
		
		public PRIVIVANTime()
		{
		}
		
		public PRIVIVANTime(float ts)
		{
			timestamp = ts;
		}
		
		public PRIVIVANTime(long longts)
		{
			timestamplong = longts;
		}

		public float timeFraction {
			get {
				return (timestamplong % oneDay) / 86400f;
			}
		}

		public long timeFractionLong {
			get {
				return (timestamplong % oneDay);
			}
		}

		/// <summary>
		/// The long division happens before the conversion to float, so this is a whole number of
		/// days.
		/// </summary>
		public float dateFraction {
			get {
				return timestamplong / oneDay;
			}
		}

		public long dateFractionLong {
			get {
				return timestamplong / oneDay;
			}
		}
		 
		
		[XmlIgnore()]
		public int hour {
			get {
				return (int)(timeFractionLong / oneHourLong);
			}
			// Keeps the date and sets the time of day to the whole given hour, which clears
			// minutes and seconds.
			set {
				timestamplong = (dateFractionLong*oneDay) + (value*oneHourLong);
			}
		}
		
		public void AddHours(int h)
		{
			timestamplong += h*oneHourLong;
		}

		public void AddSeconds(int s)
		{
			timestamplong += s;
		}
		
		/// <summary>
		/// Noon and midnight both give 0.
		/// </summary>
		public int hour12 {
			get {
				return (this.hour % 12);
			}
		}
		
		public int minute {
			get {
				return (int)((timeFractionLong - (hour * oneHourLong)) / oneMinuteLong);
			}
		}
		
		public int second {
			get {
				return (int)(timeFractionLong - (hour * oneHourLong) - (minute * oneMinuteLong));
			}
		}
		
		/// <summary>
		/// Days 360 to 364 of a year give month 13. For example, day 45 gives month 2.
		/// </summary>
		public int month {
			get {
				return (Mathf.FloorToInt(timestamp) % 365 / 30) + 1;
			}
		}
		
		public int year {
			get {
				return Mathf.FloorToInt(timestamp) / 365 + 1008;
			}
		}
		
		public int yearHal {
			get {
				return year-993;
			}
		}
		
		public string monthName {
			get {
				int m = month;
				// Month m reads the key text_ plus 21+m, so month 1 reads text_22. Month 13 shows
				// --- instead.
				if (m < 13) 	return CraftyLocalization.Loca("text_" + (monthstart+m));
				else return "---";
			}
		}
		
		public int day {
			get {
				// Gives a day of month from 1 to 30, or from 1 to 5 in month 13.
				return Mathf.FloorToInt(timestamp) % 365 % 30 + 1;
			}
		}
		
		public int season {
			get {
				int m = month;
				// Months 1 to 3 are SUMMER, 4 to 6 AUTUMN, 7 to 9 WINTER and 10 to 12 SPRING.
				// Month 13 falls through to SUMMER.
				if (m <= 3) {return SUMMER;}
				if (m <= 6) {return AUTUMN;}
				if (m <= 9) {return WINTER;}
				if (m <= 12) {return SPRING;}
				return SUMMER;
			}
		}
		
		public string seasonName {
			get {
				return CraftyLocalization.Loca("text_season_" + season);
			}
		}
		
		public int earthDay {
			get {
				// Month 13 always reports 30.
				if (this.month != 13) {return day;}
				else return 30;
			}
		}
		public int earthMonth {
			get {
				int m = month;
				// Shifts the month by six, so 1 maps to 7, 7 maps to 1 and 13 maps to 7.
				if (m < 7) 	return (m+6);
				else return (m-6);
			}
		}
		
		public int weekday {
			get {
				// Day 0 is weekday 6, and the count then wraps through 0.
				return ( ( Mathf.FloorToInt(timestamp)+6) % 7 );
			}
		}
		
		public string date {
			get {
				CraftyLocalization loca = CraftyLocalization.instance;
				// Month 13 uses a format without day, month or season.
				if (month != 13) return string.Format(loca.Get("text_dateformat",day,monthName, seasonName, year, loca.Get("text_day_"+weekday)));
				else return string.Format(loca.Get("text_dateformat_nameless",year, loca.Get("text_day_"+weekday)));
			}
		}
		
		public string time {
			get {
				CraftyLocalization loca = CraftyLocalization.instance;
				return loca.Get("text_timeformat",loca.Get("text_hour_"+hour12),hour,minute,second);
			}
		}
		
		//returns hour difference between this and other timestamp: (this - other)
		//difference of timestamps must not be large, or float calculations might screw up
		public float GetHoursDifference(PRIVIVANTime other)
		{
			return (timestamp - other.timestamp) / oneHour;
		}
		
		public static float GetHoursAsTimeStamp(float hours)
		{
			// Converts hours to float days, so 6 hours give 0.25.
			return (hours * oneHour);
		}
		
		public override string ToString()
		{
			return string.Format("[PRIVIVANTime ts {0} = {1} {2} (Long: {3})]",timestamp,date,time,timestamplong);
		}
		
		private void UpdateTSLong(float tsfloat)
		{
			this.timestamplong = (long)Math.Floor(tsfloat * oneDay);
		}
	}
}
