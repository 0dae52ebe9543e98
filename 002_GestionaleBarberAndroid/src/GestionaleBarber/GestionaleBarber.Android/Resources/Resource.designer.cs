namespace Evdevio.Droid
{
	public partial class Resource
	{
		public partial class Xml
		{
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}
	}
}
