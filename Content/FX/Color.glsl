// FX/Color: recolours each texel by the tone map that takes FromColor to ToColor: a texel's
// brightness, relative to FromColor's, scales ToColor, and so does its alpha. A texel equal to
// FromColor comes out as ToColor; transparent and black ones stay so. GrabLaser draws the items
// it pulls in with half-intensity white mapped to cyan, for their outline.
// Declared before this: ps_s0, vFrontColor, vTexCoord0, uniform vec4 FromColor, ToColor.
void main()
{
	vec4 texel = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
	vec3 luma = vec3(0.299, 0.587, 0.114);
	float tone = dot(texel.rgb, luma) / max(dot(FromColor.rgb, luma), 1.0 / 255.0);
	float coverage = texel.a / max(FromColor.a, 1.0 / 255.0);
	gl_FragColor = clamp(vec4(ToColor.rgb * tone, ToColor.a * coverage), 0.0, 1.0);
}
