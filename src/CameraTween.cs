/*
 * Sets every listed image to fully transparent white on Start. Each Space press then tweens this
 * camera over one second to a fixed position and an orthographic size of 5.5.
 */
using DG.Tweening;

using UnityEngine;

using UnityEngine.UI;



public class CameraTween : MonoBehaviour {

    private Transform cameraTr;

    public Image[] alphaTweens;


    void Start () {

        cameraTr = GetComponent<Transform>();

        for (int i = 0; i < alphaTweens.Length; i++)

        {

            alphaTweens[i].color = new Color(1, 1, 1, 0);

        }

    }

    void Update()

    {

        if (Input.GetKeyDown(KeyCode.Space))

        {

            cameraTr.DOMove(new Vector3(2.1f, 0.57f, -10f), 1);

            cameraTr.GetComponent<Camera>().DOOrthoSize(5.5f, 1);

        }



    }
}
