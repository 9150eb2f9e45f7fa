/*
 * Keeps an ordered list of journal entries alongside a history object and notifies a listener with
 * each new entry's index. Init must run before adding or importing, because it creates the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class JournalSystem
{
    public GameHistoryData history;

    public List<JournalData> journals;

    public Action<int> onRecordJournal;

    /// <summary>
    /// Listener exceptions are logged and not rethrown, so AddJournal still completes.
    /// </summary>
    public void NotifyAddJournal(int index)
    {
        try
        {
            if (onRecordJournal != null)
                onRecordJournal(index);

        }
        catch (Exception ex)
        {
            Debug.LogError("Journal record call back error: \r\n" + ex.ToString());
        }
    }

    public void Init(GameHistoryData data)
    {
        history = data;
        journals = new List<JournalData>();
    }

    public void Free()
    {
        history = null;
        journals = null;
    }

    public void AddJournal(JournalData journal)
    {
        journals.Add(journal);
        NotifyAddJournal(journals.Count - 1);
    }

    public void SetForNewGame()
    {
    }

    public void Import(BinaryReader r)
    {
        // The leading value is read and discarded; Export writes 0 there. Imported entries are
        // appended to the current list.
        int num = r.ReadInt32();
        int num2 = r.ReadInt32();
        for (int i = 0; i < num2; i++)
        {
            JournalData journalData = new JournalData();
            journalData.Import(r);
            journals.Add(journalData);
        }
    }

    public void Export(BinaryWriter w)
    {
        w.Write(0);
        w.Write(journals.Count);
        foreach (JournalData journal in journals)
            journal.Export(w);
    }
}
