/*
 * Keeps the tips a player has received, one entry per tip id, each with its area and a
 * localisation key built from both.
 */
using System.Collections.Generic;

namespace PRIVIVAN.Model {
    public class QBTipArea {

		public List<QBTipEntry> tiplist;

		public QBTipArea() {
			tiplist = new List<QBTipEntry>();
		}
  
		/// <summary>
		/// Duplicate ids are ignored. The key joins area and id with an underscore, as in area "x"
		/// and id 7 giving "x_7".
		/// </summary>
		public void addTip(int tipid, string area) {
			foreach(QBTipEntry t in tiplist) {
				if(t.tipid == tipid)
					return;
			}
			tiplist.Add(new QBTipEntry(tipid, area, area+"_"+tipid));
		}

		public bool containsTip(int tipid) {
			foreach(QBTipEntry t in tiplist) {
				if(t.tipid == tipid)
					return true;
			}
			return false;
		}
	}

	public class QBTipEntry {
		public PRIVIVANTime received;
		public int tipid;
		public string area;
		public string locastring;

		public QBTipEntry() {
			tipid = 0;
			area = "";
			locastring = "";
			received = new PRIVIVANTime();
		}

		public QBTipEntry(int id, string areacode, string loca) {
			received = new PRIVIVANTime();
			tipid = id;
			area = areacode;
			locastring = loca;
		}
	}

} // ns PRIVIVAN.Model
