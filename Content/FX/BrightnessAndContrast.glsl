// FX/BrightnessAndContrast: Contrast scales each colour channel about mid-grey (1 leaves it, 0
// gives flat grey), then Brightness is added (-1 to 1). The texture is premultiplied, so the
// straight colour is adjusted and multiplied by alpha again.
// Declared before this: ps_s0, vFrontColor, vTexCoord0, uniform vec4 Brightness, Contrast (in x).
void main()
{
	vec4 color = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
	vec3 straight = color.rgb / max(color.a, 1.0 / 255.0);
	straight = (straight - 0.5) * max(Contrast.x, 0.0) + 0.5 + Brightness.x;
	gl_FragColor = vec4(clamp(straight, 0.0, 1.0) * color.a, color.a);
}
