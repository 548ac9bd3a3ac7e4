/*
 * Defines how the channel editor reports closing: a Finished or Canceled result plus an untyped
 * payload, which is the channel data on apply and null on cancel.
 */
namespace PelvoNex
{
    public enum Result
    {
        Finished = 0,
        Canceled = 1
    }

    public delegate void CloseChannelNumEditorHandler(object sender, ReturnEventArgs args);

    public class ReturnEventArgs
    {
        private Result _result;
        private object _data;

        public ReturnEventArgs(Result result, object data)
        {
            _result = result;
            _data = data;
        }

        public Result Result
        {
            get { return _result; }
        }
        public object Data
        {
            get { return _data; }
        }
    }
}
