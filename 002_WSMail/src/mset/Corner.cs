namespace mset {
	// handy to store our rect corners in an array
	// and test which corner we are
	public enum Corner {
		/// <summary>
		/// Members take the values 0 to 3 in declaration order, so reordering them changes indices.
		/// </summary>
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
	};
}
