// Stand-in for the Immersion TouchSense haptics plugin: holds whether haptics are on; effects play nothing.
public class TouchSense {
	public static TouchSense instance = new TouchSense();

	public bool hapticsEnabled = true;

	public void playBuiltinEffect(int effectId) {
	}

	public void stopPlayingBuiltinEffect() {
	}
}
