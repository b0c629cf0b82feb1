using System;
using System.Collections.Generic;

namespace MeldaVia
{
    public class StateResultObject
    {
        public object Result;
        public Type TypeResult;
        public List<StateResultObject> ChildSRO;
        public StateResultConst State = StateResultConst.Undefined;
        public string Message = "";
        public string ItemDescription = "";

        public StateResultObject(StateResultConst _state = StateResultConst.Undefined, string _msg = "", object _result = null, string _item_descr = "")
        {
            this.State = _state;
            this.Message = _msg;
            this.Result = _result;
            this.ItemDescription = _item_descr;

            // TypeResult is filled in only when a result is given. Callers that assign Result
            // later must set TypeResult themselves.
            if (_result != null)
            {
                this.TypeResult = this.Result.GetType();
            }

            this.ChildSRO = new List<StateResultObject>();
        }
    }
}
