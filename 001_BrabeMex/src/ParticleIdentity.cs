/// <summary>
/// Twenty particle kinds numbered 0 to 19 by position, ending with UnstableParticle at 19.
/// </summary>
public enum ParticleIdentity 
{
    Up_Quark,
    Down_Quark,
    Top_Quark,
    Bottom_Quark,
    Charm_Quark,
    Strange_Quark,
    Electron,
    Muon,
    Tau,
    Electron_Neutrino,
    Muon_Neutrino,
    Tau_Neutrino,
    Gluon,
    Photon,
    Z_Boson,
    W_Boson,
    Higgs_Boson,
    Proton,
    Neutron,
    UnstableParticle
}
