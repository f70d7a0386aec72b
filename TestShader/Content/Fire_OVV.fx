// Blank placeholder for the fire shader (techniques TransformTexture).
