/*
 * Contract for writing a response: headers, content type, status code, text, binary or file
 * output, redirect and stream control.
 */
namespace Selmelio.Core;

public interface iResponse
{
    void AddHeader(String fKey, String fValue);
    void BinaryWrite(Byte[] fData);
    void Clear();
    void Close();
    String ContentType { get; set; }
    void End();
    void Flush();
    Boolean isClientConnected();
    Stream OutputStream { get; }
    void Redirect(String fURL);
    void Write(String fText);
    void WriteFile(String fURL);
    Int32 StatusCode { get; set; }
}
