// The copy of NETWORK_Control.cs's NetProvider for the build without that file (the network adapters and the server list
// need it). src/Assembly-CSharp.csproj leaves it out of the whole game's build; delete it when NETWORK_Control.cs builds.
public enum NetProvider
{
    STEAM, PHOTON, UNET
}
