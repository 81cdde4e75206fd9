// Stand-in for the Alipay payment service's notification check (Com.Alipay.Notify). The payment service
// can't be reached here, so Verify always answers false: no notification is ever confirmed as genuine.
using System.Collections.Generic;

namespace Com.Alipay
{
    public class Notify
    {
        public bool Verify(SortedDictionary<string, string> inputPara, string notify_id, string sign)
        {
            return false;
        }
    }
}
