/*
 * a single incident or event record holding a code, a date and an acknowledged flag; whether it is
 * an incident is fixed at construction, and Clone is what RealTimeData.Clone uses for each list
 * item.
 */
using System;
using DorraBex.enums;

namespace DorraBex.objects
{
    public class Incivent : ServtoothObject
    {
        private readonly bool _incident;

        private DateTime _date;

        private int _code;

        private bool _acknowledged;

        internal bool Incident { get => _incident; }

        internal DateTime Date { get => _date; set => _date = value; }

        internal int Code { get => _code; set => _code = value; }

        internal bool Acknowledged { get => _acknowledged; set => _acknowledged = value; }

        internal Incivent(bool incident)
        {
            _incident = incident;
        }

        internal Incivent Clone()
        {
            // Id is not copied, and rebuilding the date from Ticks keeps its value but leaves its
            // Kind as Unspecified.
            return new Incivent(_incident)
            {
                _code = this._code,
                _date = new DateTime(this._date.Ticks),
                _acknowledged = this._acknowledged,
            };
        }
    }
}
