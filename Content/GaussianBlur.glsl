// GaussianBlur: the weighted sum of 15 taps at SampleOffsets (in texture coordinates) with
// SampleWeights, which GameState sets for one direction at a time (a separable blur).
// Declared before this: ps_s0, vFrontColor, vTexCoord0, uniform vec4 SampleWeights[15] (in x),
// SampleOffsets[15] (in xy).
void main()
{
	vec4 color = vec4(0.0);
	for (int i = 0; i < 15; i++)
	{
		color += texture2D(ps_s0, vTexCoord0.xy + SampleOffsets[i].xy) * SampleWeights[i].x;
	}
	gl_FragColor = color * vFrontColor;
}
