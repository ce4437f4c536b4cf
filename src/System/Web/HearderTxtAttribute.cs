/*
 * Attribute holding a header label, which the spreadsheet export reads to title each enum column.
 */
using System;

 namespace System.Web
{

    public class HearderTxtAttribute : Attribute
    {
        private string _HeaderTxt;

        public string HeaderTxt
        {
            get { return _HeaderTxt; }
            protected set { _HeaderTxt = value; }
        }

        public HearderTxtAttribute(string header)
        {
            HeaderTxt = header;
        }
    }
    
    }
