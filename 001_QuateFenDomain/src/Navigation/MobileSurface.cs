using System;

namespace QuateFen.Domain.Navigation;

/// <summary>فين الموديول بيظهر على الموبايل.</summary>
[Flags]
public enum MobileSurface
{
    None = 0,
    Screen = 1,
    PayMethod = 2,
    Field = 4
}
