/*
 * Holds one four-int record of user, target user, key and param. It can be built from values or
 * read from a flat int list, and ToArray writes it back in the same order, so records can be
 * packed end to end in one list.
 */
using System.Collections.Generic;

public class ExTalentData
{
    public ExTalentData(int userId, int targetUserId, GameConst.EXTALENTKEY exTalentKey)
    {
        this.userId = userId;
        this.targetUserId = targetUserId;
        this.exTalentKey = (int) exTalentKey;
        this.param = 0;
    }

    public ExTalentData(int userId, int targetUserId, GameConst.EXTALENTKEY exTalentKey, int param)
    {
        this.userId = userId;
        this.targetUserId = targetUserId;
        this.exTalentKey = (int) exTalentKey;
        this.param = param;
    }

    /// <summary>
    /// Reads four ints from offset and advances offset by 4, so repeated calls walk a packed list;
    /// the list needs at least offset+4 entries or the indexer throws.
    /// </summary>
    public ExTalentData(List<int> datas, ref int offset)
    {
        this.userId = datas[offset];
        this.targetUserId = datas[offset + 1];
        this.exTalentKey = datas[offset + 2];
        this.param = datas[offset + 3];
        offset = offset + 4;
    }

    public int userId { get; private set; }
    public int targetUserId { get; private set; }
    public int exTalentKey { get; private set; }
    public int param { get; private set; }

    public void UpdateKey(GameConst.EXTALENTKEY updateKey)
    {
        // Only the key changes; user, target and param stay as built.
        this.exTalentKey = (int) updateKey;
    }

    /// <summary>
    /// Writes fields in the order the list constructor reads them, so reading the result from
    /// offset 0 rebuilds an equal record.
    /// </summary>
    public List<int> ToArray()
    {
        var datas = new List<int>();
        datas.Add(userId);
        datas.Add(targetUserId);
        datas.Add(exTalentKey);
        datas.Add(param);

        return datas;
    }
}
