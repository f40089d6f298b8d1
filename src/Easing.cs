public class Easing {
	public enum Equations { Linear }
}
