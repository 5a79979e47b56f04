/*
 * Carries a status message to event handlers, along with error text that defaults to empty and a
 * Completed flag. The message is fixed at construction, while Errors and Completed can be set
 * later.
 */
using NLog;
using System;

class StatusEventArgs : EventArgs
{
    private readonly string _message;
    internal StatusEventArgs(string msg)
    {
        this._message = msg;
        this.Errors = string.Empty;
    }

    internal StatusEventArgs(string msg, string errors)
    {
        this._message = msg;
        this.Errors = errors;
    }

    public string Message
    {
        get { return _message; }
    }
    private string _errors;
    public string Errors
    {
        get { return _errors; }
        set { this._errors = value; }
    }

    private bool _completed;
    public bool Completed
    {
        get { return this._completed; }
        set { this._completed = value; }
    }
}
