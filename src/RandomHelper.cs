/*
 * Random helpers that pick distinct ids in [0, upperBoundaryId), place values at random slots of
 * an array, and drop random members from a set. The static presenceSet holds the ids already
 * chosen during one call, and -1 marks unfilled array slots, so the values placed must be
 * non-negative. RemoveIdsFromSet builds on GetUniqueRandomIds by treating the chosen ids as
 * positions in the set.
 */
using System;
using System.Collections.Generic;
using Godot;

public class RandomHelper
{
    private static readonly HashSet<int> presenceSet = new HashSet<int>();
    private static readonly List<int> valuesToRemove = new List<int>();

    public static float RandomFloat(float from, float to)
    {
        return (float)GD.RandRange(from, to);
    }

    public static int RandomInt(int from, int to)
    {
        // The double result is truncated toward zero by the cast.
        return (int)GD.RandRange(from, to);
    }

    public static int[] GetUniqueRandomIds(int idsCount, int upperBoundaryId)
    {
        presenceSet.Clear();
        // Ids are written to random free slots rather than in order, so both which ids are chosen
        // and their order are random.
        int[] result = CreateArray(idsCount, -1);
        while (idsCount > 0)
        {
            // Requires idsCount <= upperBoundaryId, because once every id is taken FindUniqueId
            // keeps probing forever.
            int currentId = FindUniqueId(upperBoundaryId);
            result[FindEmptyPositionInArray(result)] = currentId;
            idsCount--;
            presenceSet.Add(currentId);
        }
        return result;
    }

    public static int[] GetUniqueRandomIdsDoubled(int idsCount, int upperBoundaryId)
    {
        presenceSet.Clear();
        // Each id lands in two random slots; for example, idsCount 2 gives four slots such as [3,
        // 1, 1, 3].
        int[] result = CreateArray(idsCount * 2, -1);
        while (idsCount > 0)
        {
            int currentId = FindUniqueId(upperBoundaryId);
            result[FindEmptyPositionInArray(result)] = currentId;
            result[FindEmptyPositionInArray(result)] = currentId;
            idsCount--;
            presenceSet.Add(currentId);
        }
        return result;
    }

    public static int[] GetRandomizedIds(int[] ids)
    {
        // Shuffles by dropping each id into a random empty slot; ids must be non-negative, because
        // negative values mark empty slots.
        int[] result = CreateArray(ids.Length, -1);
        foreach (int id in ids)
        {
            result[FindEmptyPositionInArray(result)] = id;
        }
        return result;
    }

    public static void RemoveIdsFromSet(HashSet<int> idsSet, int toRemoveCount)
    {
        if (toRemoveCount <= 0)
        {
            return;
        }

        // Picks distinct positions in the set's enumeration order, then collects the values found
        // at those positions.
        int[] toDeletePositions = GetUniqueRandomIds(toRemoveCount, idsSet.Count);
        valuesToRemove.Clear();

        int currentPos = 0;
        foreach (int id in idsSet)
        {
            if (Array.Exists(toDeletePositions, p => p == currentPos))
            {
                valuesToRemove.Add(id);
            }
            currentPos++;
        }
        
        // Removal waits until enumeration has ended, because modifying a HashSet while enumerating
        // it throws.
        foreach(int id in valuesToRemove)
        {
            idsSet.Remove(id);
        }
    }

    private static int[] CreateArray(int count, int initialValue)
    {
        int[] array = new int[count];
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = initialValue;
        }
        return array;
    }
    
    private static int FindUniqueId(int upperBoundaryId)
    {
        // Starts at a random id and probes forward with wraparound to the next unused one; for
        // example, with bound 5 and ids 2 and 3 taken, a draw of 2 yields 4. upperBoundaryId must
        // be positive, or the modulo divides by zero.
        int id = (int)(GD.Randi() % (uint)upperBoundaryId);
        while (presenceSet.Contains(id))
        {
            id = (id + 1) % upperBoundaryId;
        }
        return id;
    }

    private static int FindEmptyPositionInArray(int[] array)
    {
        // Tries up to four random slots and then scans forward with wraparound; at least one slot
        // must still be negative, or the scan never ends.
        int pos = (int)(GD.Randi() % (uint)array.Length);
        int tries = 3;
        while (array[pos] >= 0 && tries > 0)
        {
            pos = (int)(GD.Randi() % (uint)array.Length);
            tries--;
        }

        while (array[pos] >= 0)
        {
            pos = (pos + 1) % array.Length;
        }
        return pos;
    }
}
