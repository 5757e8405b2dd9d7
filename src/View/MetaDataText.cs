/*
 * Holds one named group of metadata text lines tagged with the FreeImage metadata model they came
 * from, plus a one-line summary through ToString.
 */
using System.Collections.Generic;
using FreeImageAPI;

namespace View {
	class MetaDataText {

		public string Name { get; set; }
		public FREE_IMAGE_MDMODEL Model { get; set; }
		public List<string> Tags { get; private set; }

		public MetaDataText() {
			// Without a model given, the entry holds no model's data.
			this.Model = FREE_IMAGE_MDMODEL.FIMD_NODATA;
			this.Tags = new List<string>();
		}

		public MetaDataText(string name, FREE_IMAGE_MDMODEL model, IEnumerable<string> tags) {
			this.Name = name;
			this.Model = model;
			this.Tags = new List<string>();
			// The tags are copied into a list this entry owns.
			this.Tags.AddRange(tags);
		}

		public override string ToString() {
			// A null name prints as "(null)", for example "(null), FIMD_EXIF_MAIN (3 items)".
			return (this.Name ?? "(null)") + ", " + this.Model.ToString() + " (" + this.Tags.Count + " items)";
		}

	}
}
