/*
 * Models an oil filter. Its modifier wears on every 100 ms tick in proportion to car RPM and
 * VFactory.damageFactor while above 0.1. Oil reads that modifier to scale its own wear.
 */
namespace JALVIVIK.Vehicle
{
    public class OilFilter : VComp
	{
		private VTimer timer;

		public override void Init()
		{
			base.Init();
			timer = new VTimer(100);
		}

		private void FixedUpdate()
		{
			if (inited && timer.Tick() && base.car.RPM > 0f && modifier > 0.1f)
			{
				modifier -= base.car.RPM * 1E-08f * VFactory.damageFactor;
			}
		}

		public override void SetProp(VProp newProp)
		{
			try
			{
				base.SetProp(newProp);
			}
			catch
			{
			}
		}

		public override VProp GetProp()
		{
			return base.GetProp();
		}

		private void OnDestroy()
		{
			timer = null;
		}
	}
}
