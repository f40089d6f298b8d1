/*
 * Gives static access to the scene's Mission_08_Extension and tells whether it is the current
 * mission's extension.
 */
using UnityEngine;

public class StaticM8Reference : MonoBehaviour {

	static Mission_08_Extension m8 = null;
	static bool _isM8 = false;
	public static Mission_08_Extension mission8 {
		get {
			// The scene is searched only while nothing is cached.
			if (m8 == null) {
				m8 = FindObjectOfType<Mission_08_Extension>();
			}
			return m8;
		}

		set {
			m8 = value;
		}
	}

	public static bool isMission8 {
		get {
			// The result is worked out again on every read, so a value given to the setter lasts
			// only until the next get.
			_isM8 = false;
			if (GMRewrite.currentMission != null && mission8 != null && GMRewrite.currentMission.missionExtension == mission8) {
				_isM8 = true;
			}
			return _isM8;
		}

		set {
			_isM8 = value;
		}
	}
}
