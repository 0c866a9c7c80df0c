// Placeholder (missing art): the game's lit voxel shader is not part of this edition. The engine
// stand-in draws nothing; Shader.Find only reads the name declared here.
Shader "Cykel/VoxelLit"
{
}
