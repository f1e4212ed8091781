/*
 * Picks one sprite at random from ImageOptions on Awake and gives it to the object's Image, or
 * else its SpriteRenderer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RandomImage : MonoBehaviour
{
    public Sprite[] ImageOptions;

    void Awake()
    {
        Image myImage = gameObject.GetComponent<Image>();
        if (myImage != null)
		{
            // Integer Random.Range excludes its upper bound, so every entry can be chosen.
            myImage.sprite = ImageOptions[UnityEngine.Random.Range(0, ImageOptions.Length)];
            return;
		}

        SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>();
        if (renderer != null)
        {
            renderer.sprite = ImageOptions[UnityEngine.Random.Range(0, ImageOptions.Length)];
            return;
        }


    }




}
