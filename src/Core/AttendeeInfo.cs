using Snitch.Core.Abstractions.Server;
using System;

namespace Snitch.Core
{
    public class AttendeeInfo
    {
        public int Id { get; set; }
        public string RemoteName { get; set; }
        public object ConnectivityInfo { get; set; } //либо клиент либо воркер
        public AttendeeInfo(int id, string remoteName, object connectivityInfo)
        {
            Id = id;
            RemoteName = remoteName;
            ConnectivityInfo = connectivityInfo;
        }
    }

    public static class LoggerHelper
    {
        /// <summary>
        /// The calling member's name is filled in automatically; called from Connect it returns
        /// "Connect".
        /// </summary>
        public static string GetCaller([System.Runtime.CompilerServices.CallerMemberName] string caller = null) => caller;
        /// <summary>
        /// Called from Connect it returns "Connect failed".
        /// </summary>
        public static string GetFailed([System.Runtime.CompilerServices.CallerMemberName] string caller = null) => caller + " failed";
    }   

    /// <summary>
    /// The constructor never sets ErrorCode, so a non-generic Result always has 0 there, unlike
    /// Result&lt;T&gt;, which defaults to -1.
    /// </summary>
    public class Result
    {
        public int ErrorCode { get; init; }
        public bool IsSuccess { get; init; } 
        public string Error { get; init; }   
        public Exception Exception { get; init; }  

        /// <summary>
        /// A success whose Value is default(T), which is null for reference types.
        /// </summary>
        public static Result<T> Empty<T>() =>
            new Result<T>(true, default(T));

        public static Result Fail(string error) =>
            new Result(false, error, null);

        public static Result Fail(Exception ex) =>
            new Result(false, null, ex);

        /// <summary>
        /// With no code given, ErrorCode is -1.
        /// </summary>
        public static Result<T> Fail<T>(string error) =>
            new Result<T>(false, default(T), error);
        public static Result<T> Fail<T>(string error, int ErrorCode) =>
           new Result<T>(false, default(T), error, null, ErrorCode);

        public static Result<T> Fail<T>(Exception ex) =>
            new Result<T>(false, default(T), error: null, ex);


        public static Result<T> Fail<T>(Exception ex, int ErrorCode) =>
            new Result<T>(false, default(T), error: null, ex, ErrorCode);

        public static Result Ok() =>
            new Result(true);

        public static Result<T> Ok<T>(T value) =>
            new Result<T>(true, value);

        public Result(
        bool isSuccess, string error = null,
        Exception exception = null)
        {
            IsSuccess = isSuccess;
            Error = error;
            Exception = exception;
        }
    }

    public class Result<T>
    {
        public int ErrorCode { get; init; }
        public bool IsSuccess { get; init; }
        public string Error { get; init; }
        public Exception Exception { get; init; }
        public T Value { get; init; }

        /// <summary>
        /// An errorCode of -1 means no code was supplied; every Ok and Empty result carries it.
        /// </summary>
        public Result(bool isSuccess, T value, string error = null,
            Exception exception = null, int errorCode = -1)
        {
            IsSuccess = isSuccess;
            Error = error;
            Value = value;
            Exception = exception;
            ErrorCode = errorCode;

        }

        /// <summary>
        /// A shallow copy: Value and Exception references are shared with the original.
        /// </summary>
        public Result<T> Clone()
        {
            return new Result<T>(IsSuccess, Value, Error, Exception, ErrorCode);
        }

    }
}
