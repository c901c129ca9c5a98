/// <summary>
/// Twenty-two members numbered 0 to 21 by position; inserting one renumbers the later ones.
/// </summary>
public enum BriefcaseObjectType
{
    TestTube,
    Swab,
    Phenolphthalein,
    HydrogenPeroxide,
    DistilledWater,
    Alcohol,
    URS,
    PaperStrip,
    EvidenceMarker,
    EvidenceBag,
    TapePiece,
    MagneticApplicator,
    MagneticPowderContainer,
    FingerprintCard,
    Faraday,
    XLFaraday,
    Kapak,
    HandgunBox,
    CardboardBox,
    SyringeTube,
    Camera,
    Swab_Buccal
}
