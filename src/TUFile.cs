/// <summary>
/// The header line of a request to the game's server.
/// </summary>
class TUFile {

	public static void getPostHed(ref J_String header, J_String id, J_String pass, J_String apl, J_String cmd, J_String prm) {
		header = new J_String("id=" + System.Uri.EscapeDataString(id.ToString()) + "&pass=" + System.Uri.EscapeDataString(pass.ToString())
			+ "&apl=" + apl + "&cmd=" + cmd + "&prm=" + System.Uri.EscapeDataString(prm.ToString()) + "\n");
	}
}
