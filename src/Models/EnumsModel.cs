/*
 * Enums that choose how offsets are applied and whether ceilings get caissons.
 */
namespace DorvaVan.Models;

public enum OffsetMode { Uniform, PerSide }
public enum CentralOffsetMode { Uniform, PerSide }

public enum CeilingMode { Simple, WithCaissons }
