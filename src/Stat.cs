/// <summary>
/// Upgradable value whose maximum is a base plus level times a per-level step, with a current value
/// that ResetStats fills to that maximum and a price rising with level. The Set methods return the
/// same object so calls can be chained at construction.
/// </summary>
[System.Serializable]
public class Stat {

	float multiplier;

	public float currentValue;
	public float statValue;
	public int stat;
	public float baseValue;

	public int initialPrice = 1000;
	public int priceIncrements = 1500;
	
	public int maxStat;

	public bool restores;

	public Stat() {
		name = "";
		currentValue = 0;
		statValue = 0;
		stat = 0;
		baseValue = 0;
		maxStat = 0;
	}

	public Stat(float baseValue, int max)
		: this()
	{
		this.baseValue = baseValue;
		maxStat = max;
	}

	public Stat(string name, float statValue, int stat, int price, float baseValue, int maxStat)
	{
		this.name = name;
		currentValue = 0f;
		this.statValue = statValue;
		this.stat = stat;
		this.baseValue = baseValue;
		this.maxStat = maxStat;
	}

	public string name { get; set; }

	public void SetMultiplier(float f) { multiplier = f; }

	/// <summary>
	/// Level and multiplier are added before truncation, e.g. level 2 with multiplier 0.9 gives 2.
	/// </summary>
	public int GetStat() { return (int)(stat + (1 * multiplier)); }
	
	/// <summary>
	/// Returns 0 when baseValue is not positive; otherwise base 100, step 25 at level 2 gives 150.
	/// </summary>
	public float maxValue { get { if(baseValue <= 0) { return 0f; } return baseValue + GetStat () * statValue; } }

	/// <summary>
	/// Level 2 costs 1000 + 1500 × 2 = 4000 with the default increments.
	/// </summary>
	public int price { get { return initialPrice + (priceIncrements * stat); } }

	public Stat SetValues(float statValue, int stat)
	{
		this.statValue = statValue;
		this.stat = stat;
		return this;
	}

	public Stat SetName(string name)
	{
		this.name = name;
		return this;
	}

	public Stat SetPrice(int price)
	{
		return this;
	}

	public Stat Restores(bool b)
	{
		restores = b;
		return this;
	}

	public void ResetStats()
	{
		currentValue = baseValue + GetStat () * statValue;
	}

	public void SetBaseValue(float f)
	{
		baseValue = f;
	}

	public static Stat Copy(Stat s)
	{
		// currentValue, multiplier and restores are not carried into the new Stat.
		return new Stat (s.name, s.statValue, s.stat, s.price, s.baseValue, s.maxStat);
	}
}
