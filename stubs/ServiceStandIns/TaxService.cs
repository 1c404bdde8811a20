// Stand-in for the tax service that worked out the tax of a pre-order: a cancellation is recorded, a line
// "<time> CANCEL <document> <total>" in its file, and answered "Cancelled: <document>".

class TaxService(string recordFile)
{
    private readonly object gate = new();

    public string Cancel(string document, string total)
    {
        if (string.IsNullOrEmpty(document))
            return "Rejected: no document named";
        lock (gate)
            File.AppendAllText(recordFile, $"{DateTime.Now:O} CANCEL {document} {total}{Environment.NewLine}");
        return "Cancelled: " + document;
    }
}
