/*
 * Describes one web request: its path, an optional query object, a request code, the owning haven
 * id, and flags for the loading view, token use and automatic user-data parsing. The constructor
 * leaves callbacks null and isAutoParseUserData at true.
 */
using System.Collections.Generic;

public class CAWebRequest
{
    public string path;
    public object query;
    public CANet.REQ req_code;
    public bool isViewLoading = true;
    public bool isUseToken = true;
    public bool isAutoParseUserData = true;
    public List<CAWebResultCallBack> callbacks;
    public long Id_haven;
    public CAWebRequest(string path, object obj, CANet.REQ req_code, bool isViewLoading, long l_Id_Haven, bool token)
    {
        this.path = path;
        this.query = obj;
        this.req_code = req_code;
        this.isViewLoading = isViewLoading;
        Id_haven = l_Id_Haven;
        isUseToken = token;
    }

    public bool hasQuery
    {
        get { return query != null; }
    }
}
