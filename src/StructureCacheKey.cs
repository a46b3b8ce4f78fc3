/*
 * Packs a structure type and up to two qualifiers (auto-path type, access type or an extra flag)
 * into one int, so keys compare and hash as that int alone. Bits 0–15 hold the structure, 16–19
 * the extra value, 20–23 the access type and 24–27 the path type, and the getters mask and shift
 * each field back out.
 */
using System;

public readonly struct StructureCacheKey : IEquatable<StructureCacheKey>
{
    public const int pipeRegular = 0;
    public const int pipeJunction = 1;
    public const int fenceCenter = 0;
    public const int fenceSubPath = 1;
    public const int beltInverted = 1;
    public const int railBeltUnpowered = 0;
    public const int railBeltPowered = 1;

    const int
        ExtraValueShift = 16,
        AccessTypeShift = 20,
        PathTypeShift = 24;

    /// <summary>
    /// StructureBits keeps the low 16 bits, and each other field holds four bits (0–15). The
    /// constructors add without masking, so every argument must stay inside its field's range.
    /// </summary>
    const int
        MaxStructure = 1 << ExtraValueShift,
        StructureBits = MaxStructure - 1,

        ExtraValueBits = 0xF << ExtraValueShift,
        AccessTypeBits = 0xF << AccessTypeShift,
        PathTypeBits = 0xF << PathTypeShift;

    public int value { get; }

    internal StructureCacheKey(StructureType t)
    {
        value = (int)t;
    }

    internal StructureCacheKey(StructureType t, AutoPathType autoPathType)
    {
        value = (int)t + ((int)autoPathType << PathTypeShift);
    }

    internal StructureCacheKey(StructureType t, AutoPathType autoPathType, int extraFlag)
    {
        // For example, structure 5, path type 2 and extra 1 give 5 + 33554432 + 65536 = 33619973.
        value = (int)t + ((int)autoPathType << PathTypeShift) + (extraFlag << ExtraValueShift);
    }

    internal StructureCacheKey(StructureType t, AccessType accessType)
    {
        value = (int)t + ((int)accessType << AccessTypeShift);
    }

    internal StructureCacheKey(StructureType t, int extraFlag)
    {
        value = (int)t + (extraFlag << ExtraValueShift);
    }


    public StructureType structureType => (StructureType)(value & StructureBits);
    public AutoPathType autoPathType => (AutoPathType)((value & PathTypeBits) >> PathTypeShift);
    public AccessType accessType => (AccessType)((value & AccessTypeBits) >> AccessTypeShift);
    public int extraValues => (value & ExtraValueBits) >> ExtraValueShift;

    public override bool Equals(object obj) => obj is StructureCacheKey key && Equals(key);
    public bool Equals(StructureCacheKey other) => value == other.value;
    /// <summary>
    /// Using the packed value as the hash means distinct keys always get distinct hashes.
    /// </summary>
    public override int GetHashCode() => value;

    public override string ToString()
    {
        return "CacheKey " +
               "v:" + value + " " +
               "s:" + structureType + " " +
               "auto:" + autoPathType + " " +
               "acc:" + accessType + " " +
               "extra:" + extraValues;
    }

}
