using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class Maint {
    public enum TYPE : int
    {
        NONE                = 0,
        SCHEDULED           = 1,
        EMERGANCY           = 2,
    };

    static Maint            _instance = null;
    MaintData               maintData;
    const int               PREV_MINUTES = 60; // prev minutes
    
    public Maint() {}

    public static Maint Instance {
        get {
            if (_instance == null) {
                _instance = new Maint();
            }
            return _instance;
        }
    }

    // public
    public void SetMaint(int type, string s_date, string e_date) { // start, end
        maintData = new MaintData(type, s_date, e_date);
    } // func SetMaint

    public bool InMaint() { // now in maintenance
        // Before SetMaint the struct is default and type 0 equals NONE, so no null date is parsed.
        if(maintData.type == (int) TYPE.NONE) return false;
        return Utility.inTerm(maintData.s_date, maintData.e_date);
    } // func InMaint

    public bool PrevMaint() { // present before maintenance
        if(maintData.type == (int) TYPE.NONE) return false;
        // The lead-up span runs from 60 minutes before start until end. DateTime.Parse throws on a
        // malformed date.
        DateTime prevDateTime = DateTime.Parse(maintData.s_date).AddMinutes(-PREV_MINUTES);
        DateTime e_dateTime = DateTime.Parse(maintData.e_date);
        return Utility.inTerm(prevDateTime, e_dateTime);
    } // func PrevMaint

    public int GetMinuteToMaint() { // get minute remain for maintenance
        int ret = -1;
        // PrevMaint stays true through the window itself, so InMaint must be excluded. Outside the
        // lead-up the result stays -1.
        if(PrevMaint() && !InMaint()) { // prevmaint && not during(end, start)
            // Truncated toward zero, so 90 seconds left gives 1 and the last partial minute gives
            // 0. Measured against the server clock, not the device clock.
            ret = (int) (DateTime.Parse(maintData.s_date) - TemporaryData.Instance.serverDateTime).TotalMinutes; // s_date - now
        }
        return ret;
    }

    // struct
    [StructLayout(LayoutKind.Sequential)]
    public struct MaintData {
        public MaintData(int type, string s_date, string e_date) {
            this.type = type;
            this.s_date = s_date;
            this.e_date = e_date;
        }
        public int type   { get; private set; } // ex.1 scheluded, ex.2 emergency
        public string s_date { get; private set; } // start date
        public string e_date { get; private set; } // end date
    }; // struct MaintData
} // class Maint
