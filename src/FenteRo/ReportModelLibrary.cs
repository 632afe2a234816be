/*
 * Plain data holders for a report definition. A ReportObject has a name, integer flags and an
 * ordered list of column fields; each field has a name, a width and a selected flag that starts
 * true. Subclasses supply DoReport.
 */
using System;
using System.Collections.Generic;

namespace FenteRo
{
    class ReportModelLibrary
    {
    }

    //
    // Типы полей к столбцам
    //


    public class ReportFieldObject
    {
        public string _name;
        public int _width;
        public bool _selected;

        public ReportFieldObject(string name, int width)
        {
            _name = name;
            _width = width;
            _selected = true;
        }
    }

    public abstract class ReportObject
    {
        public string _name;
        public int _flags;
        public List<ReportFieldObject> _fields;

        public ReportObject(string name, int flags)
        {
            _name = name;
            _flags = flags;

            _fields = new List<ReportFieldObject>();
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller change this report's fields.
        /// </summary>
        public List<ReportFieldObject> GetFieldList()
        {
            return _fields;
        }

        /// <summary>
        /// Fields are appended in call order, and duplicate names are not checked.
        /// </summary>
        public void AddField(string fieldName, int fieldWidth)
        {

            _fields.Add(new ReportFieldObject(fieldName, fieldWidth));
        }

        public abstract void DoReport(Boolean bPreview);

    }
}
