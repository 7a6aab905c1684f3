namespace Models;

/// <summary>
/// Model for standard API respone
/// </summary>
public class ResponseModel
{
    public ResponseModel()
    {

    }
    /// <summary>
    /// Overloaded contructor to initialize Data only
    /// </summary>
    /// <param name="data"></param>
    public ResponseModel(object data)
    {
        //set Data
        this.Data = data;
    }
    /// <summary>
    /// Overloaded contructor to initialize StatusCode only
    /// </summary>
    /// <param name="statusCode"></param>
    public ResponseModel(int statusCode)
    {
        //set statuscode
        this.StatusCode = statusCode;
    }
    /// <summary>
    /// Overloaded constructor to initialize the StatusCode and message
    /// </summary>
    /// <param name="statusCode"></param>
    /// <param name="message"></param>
    public ResponseModel(int statusCode, string message)
    {
        //set property values
        this.StatusCode = statusCode;
        // The message goes to Title. A string passed with a status code binds to this overload,
        // not the (int, object) one, so it never lands in Data.
        this.Title = message;
    }
    /// <summary>
    /// Overloaded constructor to initialize the statuscode,message and data
    /// </summary>
    /// <param name="statusCode"></param>
    /// <param name="message"></param>
    /// <param name="data"></param>
    public ResponseModel(int statusCode, string message, object data)
    {
        //set property values
        this.StatusCode = statusCode;
        this.Title = message;
        this.Data = data;
    }

    /// <summary>
    /// Overloaded constructor to initialize the statuscode and data
    /// </summary>
    /// <param name="statusCode"></param>
    /// <param name="data"></param>
    public ResponseModel(int statusCode, object data)
    {
        //set property values
        this.StatusCode = statusCode;

        // Only 400 routes the payload to Errors. Every other code, including other 4xx and 5xx
        // values, puts it in Data.
        if (statusCode == 400)
        {
            this.Errors = data;
        }
        else
        {
            this.Data = data;
        }

    }
    public int StatusCode { get; set; }
    public string Title { get; set; }
    /// <summary>
    /// Data and Errors start as empty arrays, so they serialize as [] rather than null unless set
    /// explicitly.
    /// </summary>
    public object Data { get; set; } = Array.Empty<object>();
    public object Errors { get; set; } = Array.Empty<object>();
}
